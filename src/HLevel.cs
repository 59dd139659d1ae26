/*
 * Builds a selectable card for one Level: its location name, or "Unknown" when hidden, a row of
 * enemy icons, a tinted background and a glow. Each enemy above the level's difficulty may be
 * shown as a "?" instead of its HEnemy icon, decided at random once in Init. Select and pointer
 * enter run the same scale-up tween and call onMouseover. Deselect and pointer exit scale back. A
 * click calls onClicked with the level. Both callbacks are called without null checks, so callers
 * must supply them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DarkTonic.MasterAudio;

public class HLevel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    private System.Action<Level> onMouseover;
    private System.Action<Level> onClicked;
    private Level level;

    private RectTransform rect;
    private Image image;
    private RectTransform enemyRoot;
    private RectTransform upgradeRoot;

    public static HLevel Create(Transform parent, Level level, System.Action<Level> onMouseover, System.Action<Level> onClicked)
    {
        HLevel levelButton = new GameObject("Button").AddComponent<HLevel>();
        levelButton.transform.SetParent(parent, false);
        levelButton.Init(level, onMouseover, onClicked);
        return levelButton;
    }

    private void Init(Level level, System.Action<Level> onMouseover, System.Action<Level> onClicked)
    {
        this.level = level;
        this.onMouseover = onMouseover;
        this.onClicked = onClicked;

        rect = gameObject.AddComponent<RectTransform>();
        rect.sizeDelta = new Vector2(160f, 80f);
        string text = !level.isHidden ? level.location.name : "Unknown";
        HLabel locationName = HLabel.CreateLabel(transform, text);
        locationName.transform.localPosition += Vector3.up * 25f;

        enemyRoot = new GameObject("Enemy Root").AddComponent<RectTransform>();
        enemyRoot.sizeDelta = Vector2.one * 200f;
        enemyRoot.SetParent(transform, false);
        HorizontalLayoutGroup layout = UIHelper.AddHorizontalLayout(enemyRoot.gameObject);
        layout.childControlWidth = true;
        layout.childControlHeight = true;
        foreach (ShipData shipData in level.enemyPool.GetEnemies())
        {
            float chance = 0f;
            // Enemies at or below the difficulty get chance 0. Each level above adds 0.15, so
            // level 5 at difficulty 2 gives 3 × 0.15 = 0.45.
            if(shipData.level > level.difficulty)
            {
                chance = (shipData.level - level.difficulty) * 0.15f;
            }
            if (RndHelper.Bool(chance))
            {
                HLabel value = HLabel.CreateValue(enemyRoot);
                value.SetText("?");
                // The layout controls child sizes, so this minimum gives the "?" a 50 by 50 slot
                // beside the enemy icons.
                LayoutElement element = value.gameObject.AddComponent<LayoutElement>();
                element.minWidth = 50f;
                element.minHeight = 50f;
            }
            else
            {
                HEnemy enemy = HEnemy.Create(shipData, enemyRoot);
            }
        }

        image = gameObject.AddComponent<Image>();
        image.sprite = UIResources.Button;
        // Common levels keep this text colour at 1/8 alpha. Elite and Final override it with
        // yellow or red at quarter alpha.
        image.color = UIResources.Text.Color.SetAlpha(0.125f);
        image.type = Image.Type.Sliced;

        HGlow.Create(transform, new Vector2(160f, 80f) * 4);

        switch (level.type)
        {
            case Level.Types.Common:
                break;
            case Level.Types.Elite:
                image.color = Color.yellow.SetAlpha(0.25f);
                break;
            case Level.Types.Final:
                image.color = Color.red.SetAlpha(0.25f);
                break;
            default:
                break;
        }

        Button button = gameObject.AddComponent<Button>();
        button.onClick.AddListener(OnClicked);
    }

    private void OnClicked()
    {
        onClicked(level);
        MasterAudio.PlaySound("Click 02");
    }

    public void OnSelect(BaseEventData eventData)
    {
        // Cancelling first keeps fast hover in and out from stacking scale tweens on the same
        // object.
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, Vector3.one * 1.15f, 0.05f).setEase(LeanTweenType.easeInOutCubic);
        MasterAudio.PlaySound("Click 03");
        onMouseover(level);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, Vector3.one, 0.05f).setEase(LeanTweenType.easeInOutCubic);
    }

    /// <summary>
    /// Pointer hover reuses the select path, so hovering also plays the sound and calls
    /// onMouseover.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        OnSelect(eventData);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        OnDeselect(eventData);
    }
}
