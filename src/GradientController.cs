using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tints an Image with the colour last given to Flash; Flash raises a fill value that becomes the
/// alpha, and LateUpdate runs it through MathHelper.Decelerate every frame.
/// </summary>
public class GradientController : UIObject
{
    private Image gradient;
    private float fill;
    private float fillDecayRate = 2;
    private Color color;

    private void Start ()
    {
        gradient = GetComponent<Image>();
        gradient.color = Color.black;
    }

    private void LateUpdate ()
    {
        fill = MathHelper.Decelerate(fill, 0.09f, Time.deltaTime, 71f);
        gradient.color = color.SetAlpha(fill);
    }

    private void Flash (Color color, float intensity)
    {
        this.color = color;
        // Flashes stack, but fill is capped at 3.
        fill = Mathf.Min(fill + intensity, 3);
    }
}
