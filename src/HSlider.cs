/*
 * Wraps an instantiated Slider prefab with an integer range, a sliced container frame, recolored
 * fill, background and handle states, and a number label to its right. User changes are rounded to
 * ints, passed to onChanged, shown in the label and followed by a click sound. SetValue moves the
 * slider from code.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class HSlider : MonoBehaviour 
{
    private UnityEngine.UI.Slider slider;
    private HLabel label;

    private Action<int> onChanged;
	
    public static HSlider Create(Transform parent, Vector2 size, int minValue, int maxValue, bool isInteractable, Action<int> onChanged)
    {
        Slider sl = UnityEngine.Object.Instantiate(UIResources.Slider);
        sl.transform.SetParent(parent, false);
        // Resets the position after parenting, so the slider sits at the parent's centre.
        sl.transform.localPosition = Vector3.zero;

        HSlider h = sl.gameObject.AddComponent<HSlider>();
        h.Init(size, minValue, maxValue, isInteractable, onChanged);
        return h;
    }

    private void Init(Vector2 size, int minValue, int maxValue, bool isInteractable, Action<int> onChanged)
    {
        slider = gameObject.GetComponent<Slider>();
        slider.minValue = minValue;
        slider.maxValue = maxValue;
        // Slider clamps its value to the range, so a minValue above 0 makes this start at
        // minValue.
        slider.value = 0;
        slider.interactable = isInteractable;
        // The lambda ignores its float argument; OnValueChanged reads slider.value again instead.
        slider.onValueChanged.AddListener( (float f) => { OnValueChanged(); });

        this.onChanged = onChanged;

        // The frame is 7.5 wider and 2.5 taller than the slider. Sliced mode keeps its corners
        // unstretched.
        HImage img = HImage.Create(transform, UIResources.Container, size + new Vector2(7.5f, 2.5f), Colors.UIPrimary.Color.SetAlpha(0.5f), false);
        img.SetType(UnityEngine.UI.Image.Type.Sliced);

        RectTransform rect = GetComponent<RectTransform>();
        rect.sizeDelta = size;
        
        slider.fillRect.GetComponent<Image>().color = UIResources.Text.Color;
        // Zero offsets make both the fill and its parent area stretch exactly to their anchors
        // with no inset.
        slider.fillRect.offsetMin = Vector2.zero;
        slider.fillRect.offsetMax = Vector2.zero;

        RectTransform rectFill = slider.fillRect.parent.GetComponent<RectTransform>();
        rectFill.offsetMin = Vector2.zero;
        rectFill.offsetMax = Vector2.zero;

        // Needs a child named Background in the prefab.
        Image background = slider.gameObject.transform.Find("Background").GetComponent<Image>();
        background.color = UIResources.Text.Color.SetAlpha(32 / 255.0f);

        // A new ColorBlock leaves every field at zero, so pressed and colorMultiplier are set too.
        // Disabled is clear, so a slider that isn't interactable shows no handle tint.
        ColorBlock cb = new ColorBlock();
        cb.normalColor = UIResources.Text.Color;
        cb.highlightedColor = UIResources.Text.Color;
        cb.pressedColor = UIResources.Text.Color;
        cb.colorMultiplier = 1f;
        cb.fadeDuration = 0.05f;
        cb.disabledColor = Color.clear;

        slider.colors = cb;

        label = HLabel.CreateText(transform, "000", HLabel.Alignments.Center);
        // The label sits 12.5 past the right edge. With a width of 100 it is 62.5 right of centre.
        label.transform.localPosition += Vector3.right * (12.5f + rect.sizeDelta.x / 2);
    }

    public void SetValue(float val)
    {
        // Assigning a different value fires onValueChanged, so onChanged and the click sound also
        // run.
        slider.value = val;
        label.SetText(Mathf.RoundToInt(slider.value).ToString(), 1);
    }

    private void OnValueChanged()
    {
        // Rounds the float to an int, so 3.6 is reported as 4.
        onChanged(Mathf.RoundToInt(slider.value));
        label.SetValue(Mathf.RoundToInt(slider.value));
        
        MasterAudio.PlaySound("Text Click");
    }
}
