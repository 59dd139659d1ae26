/*
 * Shows a Level's map inside this panel, or the text "NO DATA" when the level is hidden. Display
 * hides the map shown before, moves the level's map under this object at double scale, and starts
 * a zoom-in tween from zero. When the tween finishes, the canvas group becomes interactable. The
 * hidden case changes only the label and the old map, and plays no tween.
 */
using UnityEngine;

public class HMap : MonoBehaviour
{
    private CanvasGroup group;
    private Map map;
    private HLabel hiddenLabel;
    private Transform enemyRoot;

    private void Awake()
    {
        group = gameObject.AddComponent<CanvasGroup>();
    }

    public static HMap Create(Transform parent)
    {
        HMap diag = new GameObject("HMap").AddComponent<HMap>();
        diag.transform.SetParent(parent, false);
        diag.Init();
        return diag;
    }

    private void Init()
    {
        hiddenLabel = HLabel.CreateText(transform);
    }

    public void Display(Level level)
    {
        if (level.isHidden)
        {
            hiddenLabel.gameObject.SetActive(true);
            hiddenLabel.SetText("NO DATA");
            // The hidden branch neither activates the panel nor calls Open.
            if(map)
            {
                map.gameObject.SetActive(false);
            }
        }
        else
        {
            hiddenLabel.gameObject.SetActive(false);
            gameObject.SetActive(true);
            if (map)
            {
                map.gameObject.SetActive(false);
            }

            // The map is kept here so that the next Display can deactivate it before showing
            // another.
            map = level.map;
            map.gameObject.SetActive(true);
            map.transform.SetParent(transform, false);
            // The panel itself tweens to scale 2, so the map ends at 2 × 2 = 4 times its own size.
            map.transform.localScale = Vector3.one * 2f;

            Open();
        }
    }

    private void Open()
    {
        LeanTween.cancel(gameObject);
        // Restarting from zero makes every Display replay the zoom, even when the panel is already
        // open.
        transform.localScale = Vector3.zero;
        LTDescr tween = LeanTween.scale(gameObject, Vector3.one * 2f, 0.125f);
        tween.setEase(LeanTweenType.easeInOutCubic);
        tween.setOnComplete(OnOpenComplete);
        DarkTonic.MasterAudio.MasterAudio.PlaySound("Menu Open");
    }

    private void OnOpenComplete()
    {
        group.interactable = true;
    }

    private void OnDestroy()
    {
        if (enemyRoot)
        {
            Destroy(enemyRoot.gameObject);
        }
    }
}
