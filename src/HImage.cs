/*
 * Wraps a UI Image together with a child glow. Create adds both, and size changes keep the glow at
 * four times the image size. The setters pass sprite, colour, fill method, fill amount and image
 * type straight through to the Image.
 */
using UnityEngine;
using UnityEngine.UI;

public class HImage : MonoBehaviour
{
    private Image image;
    private HGlow glow;

    public Vector2 Size { get { return image.rectTransform.sizeDelta; } }

    /// <summary>
    /// This overload uses the UI text colour.
    /// </summary>
    public static HImage Create (Transform parent, Sprite sprite, Vector2 size, bool preserveAspect = false)
    {
        return Create (parent, sprite, size, UIResources.Text.Color, preserveAspect);
    }

    public static HImage Create (Transform parent, Sprite sprite, Vector2 size, Color color, bool preserveAspect = false)
    {
        var a = new GameObject ("Image").AddComponent<HImage>();

        a.transform.SetParent (parent, false);

        a.Init (sprite, size, color, preserveAspect);

        return a;
    }

    private	void Init (Sprite sprite, Vector2 size, Color color, bool preserveAspect)
    {
        image = gameObject.AddComponent<Image>();

        image.sprite = sprite;
        image.color = color;

        image.rectTransform.sizeDelta = size;
        image.preserveAspect = preserveAspect;

        // The glow is four times the image, for example 40 by 40 for a 10 by 10 image.
        glow = HGlow.Create(transform, size * 4);
    }

    public void SetSize (Vector2 size)
    {
        image.rectTransform.sizeDelta = size;

        // The glow is resized too, so the four times ratio holds.
        glow.SetSize(size * 4);
    }

    public void SetImage (Sprite sprite)
    {
        image.sprite = sprite;
    }

    public void SetColor (Color color)
    {
        image.color = color;
    }

    /// <summary>
    /// The fill method matters only once the type is Filled, which SetFill or SetType sets.
    /// </summary>
    public void SetFillType (Image.FillMethod fillType)
    {
        image.fillMethod = fillType;
    }

    public void SetFill (float amount)
    {
        // fillAmount only shows on a Filled image, so the type is switched first.
        image.type = Image.Type.Filled;
        image.fillAmount = amount;
    }

    public void SetType (Image.Type type)
    {
        image.type = type;
    }
}
