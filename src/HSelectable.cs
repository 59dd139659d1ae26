/*
 * A square, sprite-faced grid button that reports its index to an owner callback when clicked.
 * Pointer enter and exit are routed to select and deselect. These scale the button to 1.15 or back
 * to 1 over 0.05 s, and selecting also plays a click sound.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class HSelectable : MonoBehaviour, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler, UnityEngine.EventSystems.ISelectHandler, UnityEngine.EventSystems.IDeselectHandler 
{
    private Action<int> onClicked;

    private int index;
    private RectTransform rect;
    private HLabel label;
    private UnityEngine.UI.Image image;

    public static HSelectable Create (Transform parent, int index, bool isSelected, Sprite sprite, Action<int> onClicked)
    {
        HSelectable s = new GameObject("Button").AddComponent<HSelectable>();
        s.Init(parent, index, isSelected, sprite, onClicked);
        return s;
    }


    private void Init(Transform parent, int index, bool isSelected, Sprite sprite, Action<int> onClicked)
    {
        transform.SetParent(parent, false);

        rect = gameObject.AddComponent<RectTransform>();
        rect.sizeDelta = new Vector2(100, 20);

        image = gameObject.AddComponent<UnityEngine.UI.Image>();
        image.sprite = sprite;

        // Gray tint marks the entry that is currently chosen.
        if (isSelected)
        image.color = Color.gray;


        // The glow is 120x120, four times the final 30x30 button.
        HGlow.Create(transform, new Vector2(30,30)  * 4);

        this.index = index;
        this.onClicked = onClicked;

        UnityEngine.UI.Button button = gameObject.AddComponent<UnityEngine.UI.Button>();
        button.onClick.AddListener(OnClicked);

        // This later size wins over the 100x20 set earlier, so the button ends at 30x30, the same
        // as HSelector's grid cell.
        RectTransform buttonRect = this.GetComponent<RectTransform>();
        buttonRect.sizeDelta = new Vector2(30,30);
    }


    private void OnClicked()
    {
        // The callback runs before the sound. The owner may destroy the grid here, but Unity
        // defers destruction to the end of the frame, so the sound call still runs.
        onClicked(index);
        MasterAudio.PlaySound("Click 02");
    }


    public void OnSelect (UnityEngine.EventSystems.BaseEventData eventData)
    {
        // Cancelling first stops a quick enter/exit from stacking competing scale tweens.
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, Vector3.one * 1.15f, 0.05f).setEase(LeanTweenType.easeInOutCubic);
        MasterAudio.PlaySound("Click 03");
    }

    public void OnDeselect (UnityEngine.EventSystems.BaseEventData eventData)
    {
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, Vector3.one, 0.05f).setEase(LeanTweenType.easeInOutCubic);
    }

    public void OnPointerEnter (UnityEngine.EventSystems.PointerEventData eventData)
    {
        OnSelect(eventData);
    }

    public void OnPointerExit (UnityEngine.EventSystems.PointerEventData eventData)
    {
        OnDeselect(eventData);
    }

}
