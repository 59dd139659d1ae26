/*
 * Builds a UI image under a parent that uses a scanline material, sized to the given size and
 * ignored by pointer raycasts. Static overlays stay in place. Oneshot overlays squash their
 * vertical scale from 1 to 0 over 0.125 s and then destroy themselves.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class HScanlines : MonoBehaviour
{
    private UnityEngine.UI.Image image;

    public enum Types
    {
        Static,
        Oneshot,
    }


    public static HScanlines Create (Transform parent, Vector2 size, Types type)
    {
        HScanlines m = new GameObject("Scanlines").AddComponent<HScanlines>();
        m.Init(parent, size, type);
        return m;
    }

    private void Init(Transform parent, Vector2 size, Types type)
    {
        transform.SetParent(parent, false);

        RectTransform rect= gameObject.AddComponent<RectTransform>();
        rect.sizeDelta = size;

        image = gameObject.AddComponent<UnityEngine.UI.Image>();
        // Not a raycast target, so the overlay never catches clicks meant for controls beneath it.
        image.raycastTarget = false;

        switch(type)
        {
            case Types.Static:
            {
                image.material = UIResources.Scanlines;
            }
            break;

            case Types.Oneshot:
            {
                image.material = UIResources.Shiftlines;
                ShiftOut();
            }
            break;
        }
    }


    private void ShiftOut()
    {
        // Clears any running tween on this object first, so two tweens never drive the scale at
        // once.
        LeanTween.cancel(gameObject);

        LTDescr l = LeanTween.value(gameObject, 1, 0, 0.125f);
        l.setEaseInOutCubic();
        l.setOnUpdate(OnShiftUpdate);
        l.setOnComplete(OnShiftOutComplete);
    }

    private void OnShiftOutComplete()
    {
        Destroy(gameObject);
    }

    private void OnShiftUpdate(float val)
    {
        // Only y changes, so the lines collapse toward the horizontal centre line.
        transform.localScale = new Vector3(1, val, 1);
    }
}
