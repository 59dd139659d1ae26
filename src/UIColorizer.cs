/*
 * On Start, tints the Text, TextMeshPro text or Image on the same object with a palette colour
 * from GlobalColours.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIColorizer : MonoBehaviour
{
    public GlobalColours.Types colorType;
    /// <summary>
    /// -1 keeps the palette alpha; any other value replaces it.
    /// </summary>
    public float alphaOverride = -1f;

    private void Start()
    {
        ApplyColor();
    }

    private void ApplyColor()
    {
        var text = GetComponent<Text>();
        var tm = GetComponent<TMPro.TextMeshProUGUI>();
        var image = GetComponent<Image>();

        var c = Singleton<GlobalColours>.Instance.GetColor(colorType);
        if (alphaOverride != -1)
        {
            c = c.SetAlpha(alphaOverride);
        }
        if (text)
        {
            text.color = c;
        }

        // The Image is tinted only when there is no TextMeshPro component; a Text and a
        // TextMeshPro on the same object are both tinted.
        if (tm)
        {
            tm.color = c;
        }
        else if (image)
        {
            image.color = c;
        }
    }
}
