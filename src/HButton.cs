/*
 * Builds a UI button entirely in code: a label, a sliced background image, a glow and a Button
 * whose click calls a callback with an integer action ID. Create must be used, since Init adds
 * every component. The pointer and selection handlers add a quick scale tween on hover and play
 * click sounds, and SetState turns interaction on or off.
 */
using System;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    /// <summary>
    /// One callback can serve many buttons, because each button passes back its own buttonAction.
    /// </summary>
    private Action<int> onClicked;

    private int buttonAction;
    private Button button;
    private RectTransform rect;
    private HLabel label;
    private Image image;
    private HGlow glow;

    public static HButton Create (Transform parent, int buttonAction, string text, Action<int> onClicked)
    {
        var a = new GameObject("Button").AddComponent<HButton>();

        a.Init (parent, buttonAction, text, onClicked);

        return a;
    }

    private void Init (Transform parent, int buttonAction, string text, Action<int> onClicked)
    {
        transform.SetParent(parent, false);

        rect = gameObject.AddComponent<RectTransform>();
        rect.sizeDelta = new Vector2(100, 20);

        label = HLabel.CreateText(transform, text, HLabel.Alignments.Center);

        image = gameObject.AddComponent<Image>();
        image.sprite = UIResources.Button;
        image.color = UIResources.Text.Color.SetAlpha(0.25f);
        image.type = Image.Type.Sliced;

        // The glow starts at four times the button's size.
        glow = HGlow.Create(transform, new Vector2(100, 20) * 4);

        this.buttonAction = buttonAction;
        this.onClicked = onClicked;

        button = gameObject.AddComponent<Button>();
        button.onClick.AddListener(OnClicked);

        // Hovered and pressed states show the filled sprite, and the disabled state shows the
        // faded one.
        button.transition = Selectable.Transition.SpriteSwap;

        // spriteState is a struct, so the copy is changed and then assigned back; changing the
        // copy alone would have no effect.
        var colors = button.spriteState;

        colors.highlightedSprite = UIResources.ButtonFilled;
        colors.pressedSprite = UIResources.ButtonFilled;
        colors.disabledSprite = UIResources.ButtonFaded;

        button.spriteState = colors;

        var buttonRect = GetComponent<RectTransform>();

        buttonRect.sizeDelta = new Vector2(100, 20);
    }

    public void SetState (bool isActive)
    {
        // Turning off raycastTarget as well stops the image from receiving pointer events, so a
        // disabled button neither scales on hover nor plays a sound.
        button.interactable = isActive;
        image.raycastTarget = isActive;
    }

    public void SetSize (Vector2 size)
    {
        GetComponent<RectTransform>().sizeDelta = size;

        // The glow is set to the same size here, not to the four times used at creation.
        glow.SetSize(size);
    }

    public void SetText (string text)
    {
        label.SetText(text, 1f);
    }

    public void SetFillColor (Color color)
    {

    }

    private void OnClicked ()
    {
        // The callback runs before the click sound plays.
        onClicked(buttonAction);

        MasterAudio.PlaySound("Click 02");
    }
    
    public void OnSelect (BaseEventData eventData)
    {
        MasterAudio.PlaySound("Click 03");
    }

    public void OnDeselect (BaseEventData eventData)
    {
    }

    public void OnPointerEnter (PointerEventData eventData)
    {
        // Any running tween is cancelled first, so enter and exit tweens do not fight over the
        // scale.
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, Vector3.one * 1.15f, 0.05f).setEase(LeanTweenType.easeInOutCubic);

        MasterAudio.PlaySound("Click 03");
    }

    public void OnPointerExit (PointerEventData eventData)
    {
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, Vector3.one, 0.05f).setEase(LeanTweenType.easeInOutCubic);
    }
}
