/*
 * Flips this component's enabled flag and recolours every listed image to match: enabledColor when
 * on, disabledColor when off.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Toggleable : MonoBehaviour
{
    public Color enabledColor;
    public Color disabledColor;

    public List<Image> images = new List<Image>();

    public void Toggle()
    {
        enabled = !enabled;
        ChangeColor();
    }

    private void ChangeColor()
    {
        foreach (var image in images)
        {
            image.color = enabled ? enabledColor : disabledColor;
        }
    }
}
