/*
 * Builds TextMeshPro labels through static factories that choose font, size and alignment, and can
 * type text out one letter at a time. SetText queues characters in a buffer, and Update moves one
 * per timer tick into the shown text, adding a trailing underscore while more remain and playing a
 * click sound. SetValue writes at once and skips a write equal to the current content. Typed
 * letters and SetValue writes go through UpdateGlow, which sizes the HGlow from character count
 * and font size and shifts it over the text for left or right alignment. Init creates the label
 * and glow, so every setter depends on it having run.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HLabel : MonoBehaviour
{
    public enum Alignments { Center, Left, Right}
    public Vector2 Pivot { get { return label.rectTransform.pivot; } }
    public float Width  { get { return label.preferredWidth; } }
    public float Height { get { return label.preferredHeight; } }
    /// <summary>
    /// True while queued letters remain, so it turns false only after Update has shown the last
    /// one.
    /// </summary>
    public bool IsAnimating { get { return buffer.Length > 0; } }
    /// <summary>
    /// While typing, this count includes the underscore cursor.
    /// </summary>
    public int Length   { get { return label.text.Length; } }
    public string Text  { get { return label.text; } }
    private TextMeshProUGUI label;
    private StringBuilder buffer = new StringBuilder();
    private StringBuilder text = new StringBuilder();
    private float letterTimer;
    private float letterRate;
    /// <summary>
    /// Only the int overload of SetValue reads and writes this. Init sets it to -1, so a first
    /// SetValue(-1) after Init returns early and writes nothing.
    /// </summary>
    private int internalValue = int.MinValue;
    private HGlow glow;
    private Alignments alignment;

    public static HLabel CreateText(Transform parent, string text = "", Alignments alignment = Alignments.Center)
    {
        HLabel label = new GameObject("Label").AddComponent<HLabel>();
        label.Init(parent, text, UIData.TextSize.Text, UIResources.FontText, alignment);
        return label;
    }

    /// <summary>
    /// Differs from CreateText only in font, but FontLabel also makes SetText upper-case the text.
    /// </summary>
    public static HLabel CreateLabel(Transform parent, string text = "", Alignments alignment = Alignments.Center)
    {
        HLabel label = new GameObject("Label").AddComponent<HLabel>();
        label.Init(parent, text, UIData.TextSize.Text, UIResources.FontLabel, alignment);
        return label;
    }

    public static HLabel CreateValue(Transform parent, Alignments alignment = Alignments.Center)
    {
        HLabel label = new GameObject("Label").AddComponent<HLabel>();
        label.Init(parent, string.Empty, UIData.TextSize.Value, UIResources.FontLabel, alignment);
        return label;
    }

    public static HLabel CreateTitle(Transform parent, Alignments alignment = Alignments.Center)
    {
        HLabel label = new GameObject("Label").AddComponent<HLabel>();
        label.Init(parent, string.Empty, UIData.TextSize.Title, UIResources.FontTitle, alignment);
        // Titles alone get a fixed 600 by 600 rect.
        Vector2 size = Vector2.one * 600f;
        label.GetComponent<RectTransform>().sizeDelta = size;
        return label;
    }

    public static HLabel CreateWeapon(Transform parent, string text = "", Alignments alignment = Alignments.Center)
    {
        HLabel label = new GameObject("Label").AddComponent<HLabel>();
        label.Init(parent, text, UIData.TextSize.Weapon, UIResources.FontLabel, alignment);
        return label;
    }

    private void Init(Transform parent, string text, UIData.TextSize size, TMP_FontAsset font, Alignments alignment)
    {
        this.alignment = alignment;
        transform.SetParent(parent, false);
        label = gameObject.AddComponent<TextMeshProUGUI>();
        label.transform.SetParent(transform, false);
        label.color = UIResources.Text.Color;
        label.font = font;
        // The enum's integer value becomes the font size, and it also sizes the glow and sets the
        // per-letter delay in Update.
        label.fontSize = (int)size;
        switch (alignment)
        {
            case Alignments.Center:
                label.alignment = TextAlignmentOptions.Center;
                break;
            case Alignments.Left:
                label.alignment = TextAlignmentOptions.Left;
                // With the pivot on the left edge, localPosition marks where the text starts.
                // Right does the same for where it ends, and Center keeps the default pivot.
                label.rectTransform.pivot = new Vector2(0f, 0.5f);
                break;
            case Alignments.Right:
                label.alignment = TextAlignmentOptions.Right;
                label.rectTransform.pivot = new Vector2(1f, 0.5f);
                break;
        }
        label.raycastTarget = false;

        // The glow starts as a square whose side equals the font size, until the first UpdateGlow
        // resizes it.
        glow = HGlow.Create(transform, Vector2.one * (int)size);

        internalValue = -1;

        // A label created with empty text shows nothing until something is set.
        if (text != string.Empty)
        {
            SetText(text);
        }
    }

    public void SetText(string text, float letterRate = 1f)
    {
        this.letterRate = letterRate;

        // Empty text is written at once, and letters still queued from an earlier call are
        // dropped.
        if (text.Length == 0)
        {
            this.text.Remove(0, this.text.Length);
            buffer.Remove(0, buffer.Length);
            label.text = string.Empty;
        }
        else
        {
            // This covers labels from CreateLabel, CreateValue and CreateWeapon.
            if (label.font == UIResources.FontLabel)
            {
                text = text.ToUpper();
            }

            // Any text still typing is replaced. label.text is not cleared here, so the old
            // content stays visible until Update's first tick.
            this.text.Remove(0, this.text.Length);
            buffer.Remove(0, buffer.Length);
            buffer.Append(text);
        }
    }

    public void SetValue(int value)
    {
        if (internalValue == value)
        {
            return;
        }

        internalValue = value;
        label.text = value.ToString();
        UpdateGlow();
    }

    public void SetValue(string value)
    {
        if (value == label.text)
        {
            return;
        }

        label.text = value;
        UpdateGlow();
    }

    public void SetColor(Color color)
    {
        label.color = color;
    }

    private void Update()
    {
        if (buffer.Length <= 0) { return; }

        letterTimer -= Time.deltaTime;
        if(letterTimer <= 0f)
        {
            // The delay shrinks as letterRate or font size grows: size 20 at rate 1 gives 0.05 / 1
            // / 20 = 0.0025 s. Only one letter is added per tick, so the speed is capped at one
            // letter per frame.
            letterTimer = 0.05f / letterRate / label.fontSize;

            text.Append(buffer[0]);
            buffer.Remove(0, 1);
            label.text = text.ToString();
            if(buffer.Length > 0)
            {
                // The cursor is added only to label.text and not to the text builder, so the next
                // tick rebuilds the string without it.
                label.text += "_";
            }

            DarkTonic.MasterAudio.MasterAudio.PlaySound("Text Click");
            UpdateGlow();
        }
    }

    private void UpdateGlow()
    {
        float width = label.preferredWidth;
        float height = label.preferredHeight;
        Vector3 offset = Vector3.zero;
        RectTransform rect = GetComponent<RectTransform>();
        switch (alignment)
        {
            case Alignments.Center:
                offset = Vector3.zero;
                break;
            case Alignments.Left:
                // The left pivot makes the text extend rightwards from the origin, so the glow
                // moves half the preferred width to centre on it.
                offset = Vector3.right * width / 2;
                break;
            case Alignments.Right:
                offset = Vector3.left * width / 2;
                break;
            default:
                break;
        }

        // Size comes from character count, not measured width. Five characters at size 20 give
        // (100, 20) × 4 = 400 by 80, and the underscore counts while typing.
        glow.SetSize(new Vector2(label.fontSize * label.text.Length, label.fontSize) * 4f);
        glow.transform.localPosition = offset;

    }
}
