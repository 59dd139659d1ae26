/*
 * Shows an integer as visible bar images in a horizontal row of three. A change is animated by
 * tweening a float from 0 up to the new value, and bars are switched on or off as its floor
 * crosses each whole number. A click sound plays whenever the visible count changes. Alignment
 * picks the pivot and the child alignment, so the row grows from the left or from the centre.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

public class HDiscreteBar : MonoBehaviour
{
    public enum Alignment
    {
        Left = 0,
        Center = 1
    }

    private List<HImage> bars = new List<HImage>();

    private int activeCount;

    public static HDiscreteBar Create (Transform parent, float size, Alignment alignment = Alignment.Left)
    {
        var a = new GameObject("HDiscreteBar").AddComponent<HDiscreteBar>();

        a.transform.SetParent (parent, false);
        a.Init (size, alignment);

        return a;
    }

    private void Init (float size, Alignment alignment)
    {
        var rect = gameObject.AddComponent<RectTransform>();

        // This default applies only if alignment is neither Left nor Center.
        var pivot = TextAnchor.MiddleCenter;

        switch (alignment)
        {
            case Alignment.Left:

                rect.pivot = new Vector2 (0, 0.5f);
                pivot = TextAnchor.MiddleLeft;

                break;

            case Alignment.Center:

                rect.pivot = new Vector2 (0.5f, 0.5f);
                pivot = TextAnchor.MiddleCenter;

                break;
            default:
                break;
        }

        var group = gameObject.AddComponent<HorizontalLayoutGroup>();

        group.childAlignment = pivot;

        // The layout places the bars but never resizes them, so each keeps the size given to
        // HImage.Create.
        group.childControlWidth = false;
        group.childControlHeight = false;

        group.childForceExpandWidth = false;
        group.childForceExpandHeight = false;

        for (int i = 0; i < 3; i++)
        {
            var bar = HImage.Create(transform, UIResources.Bar, Vector2.one * size);

            bars.Add(bar);
        }

        // All three bars start active, so activeCount starts at 3.
        activeCount = bars.Count;
    }

    private void SetBars(int count)
    {
        // Tween frames with the same floor return here, so the sound plays once per step, not once
        // per frame.
        if (count == activeCount) return;

        activeCount = count;

        for (int i = 0; i < count; i++)
        {
            bars[i].gameObject.SetActive(true);
        }

        for (int i = count; i < bars.Count; i++)
        {
            bars[i].gameObject.SetActive(false);
        }

        MasterAudio.PlaySound("Text Click");
    }

    public void SetValue (int val)
    {
        LeanTween.cancel(gameObject);

        // The tween always starts at 0, not at the current count. Setting 2, for example, empties
        // the row and then shows one bar and then two within 0.15 seconds, with a click at each
        // step.
        var tween = LeanTween.value(gameObject, 0, val, 0.15f);

        tween.setEase(LeanTweenType.easeInOutCubic);

        tween.setOnUpdate(OnValueUpdate);
    }

    private void OnValueUpdate (float val)
    {
        SetBars(Mathf.FloorToInt(val));
    }
}
