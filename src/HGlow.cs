/*
 * Adds a soft glow sprite under a parent, drawn with the glow material at a very faint alpha. Its
 * callers size it at four times the element it surrounds.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HGlow : MonoBehaviour
{
    private Image image;

    public Vector2 Size { get { return image.rectTransform.sizeDelta; } }

    public static HGlow Create (Transform parent, Vector2 size)
    {
        var a = new GameObject ("HGlow").AddComponent<HGlow>();

        a.transform.SetParent (parent, false);

        a.Init (size);

        return a;
    }

    private void Init (Vector2 size)
    {
        image = gameObject.AddComponent<Image>();

        image.material = UIResources.GlowMaterial;
        // 4/255 makes the glow barely visible on its own.
        image.color = UIResources.Text.Color.SetAlpha (4f / 255f);
        image.sprite = UIResources.Glow;

        // The glow does not catch pointer events, so clicks reach the controls it overlaps.
        image.raycastTarget = false;

        SetSize (size);
    }

    public void SetSize (Vector2 size)
    {
        image.rectTransform.sizeDelta = size;
    }
}
