/*
 * Shows one selectable ship entry. A click on an unselected entry plays a shrink-in animation,
 * shows the outer border and raises Changed with itself as sender. Select and Deselect can also be
 * called directly, and neither raises Changed, so listeners hear only about clicks.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShipPreview : MonoBehaviour {
  [SerializeField] private Image outerBorder;
  [SerializeField] private Image innerBorder;
  [SerializeField] private Image avatar;

  private bool isSelected;

  public ShipData ShipData { get; private set; }

  #region Events

  public delegate void ShipPreviewEvent(ShipPreview sender);
  public event ShipPreviewEvent Changed;

  public void OnChanged() { if (Changed != null) Changed(this); }

  #endregion

  private void Awake() {
    // Every entry starts unselected, with its outer border fully transparent.
    Deselect();
  }

  public void Init(ShipData shipData) {
    this.ShipData = shipData;
  }

  public void OnButtonClicked() {
    if (isSelected) return;
    Select();
    OnChanged();
  }

  public void Select() {
    // Each image's running tween is cancelled before its scale is reset, so a repeated Select
    // restarts cleanly from 2x, 3x and 5x down to 1 over 0.3 s.
    LeanTween.cancel(innerBorder.gameObject);
    innerBorder.transform.localScale = Vector3.one * 2;
    LeanTween.scale(innerBorder.gameObject, Vector3.one, 0.3f).setEase(LeanTweenType.easeOutSine);

    outerBorder.color = GlobalColours.Get(GlobalColours.Types.UIText);
    LeanTween.cancel(outerBorder.gameObject);
    outerBorder.transform.localScale = Vector3.one * 3;
    LeanTween.scale(outerBorder.gameObject, Vector3.one, 0.3f).setEase(LeanTweenType.easeOutSine);

    LeanTween.cancel(avatar.gameObject);
    avatar.transform.localScale = Vector3.one * 5;
    LeanTween.scale(avatar.gameObject, Vector3.one, 0.3f).setEase(LeanTweenType.easeOutSine);

    isSelected = true;
  }

  public void Deselect() {
    // Deselect hides the border through alpha 0 instead of disabling it, so Select only has to
    // restore the opaque colour.
    outerBorder.color = GlobalColours.Get(GlobalColours.Types.UIText).SetAlpha(0);
    isSelected = false;
  }
}
