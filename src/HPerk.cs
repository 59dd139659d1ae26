/*
 * Builds a perk button with a label below, a faint circle holding the perk's symbol above, and a
 * sliced button background, all as children of one object made by Create. Clicking reports the
 * perk through onClicked. Hovering or controller selection reports it through onMouseover and
 * scales the button up, and leaving scales it back.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HPerk : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
	private System.Action<PerkData> onClicked;

	private System.Action<PerkData> onMouseover;

	private RectTransform rect;

	private HLabel label;

	private Image image;

	private PerkData perk;

	private HImage symbol;

	public static void Create(Transform parent, PerkData perk, System.Action<PerkData> onClicked, System.Action<PerkData> onMouseover)
	{
		new GameObject("Button").AddComponent<HPerk>().Init(parent, perk, onClicked, onMouseover);
	}

	private void Init(Transform parent, PerkData perk, System.Action<PerkData> onClicked, System.Action<PerkData> onMouseover)
	{
		base.transform.SetParent(parent, false);
		rect = base.gameObject.AddComponent<RectTransform>();
		rect.sizeDelta = new Vector2(100f, 60f);
		// The label sits 12 units below centre while the circle and symbol sit 8 above, inside the
		// 100 by 60 button.
		label = HLabel.CreateLabel(base.transform, perk.GetName(), HLabel.Alignments.Center);
		label.transform.localPosition = Vector3.down * 12f;
		image = base.gameObject.AddComponent<Image>();
		image.sprite = UIResources.Button;
		image.color = UIResources.Text.Color.SetAlpha(0.25f);
		image.type = Image.Type.Sliced;
		Color color = Colors.UIPrimary.Color.SetAlpha(0.1f);
		// This is created before the symbol so that UGUI draws the backing circle underneath it,
		// since later siblings render on top.
		HImage hImage = HImage.Create(base.transform, UIResources.Circle, Vector2.one * 25f, color, false);
		hImage.transform.localPosition = Vector2.up * 8f;
		symbol = HImage.Create(base.transform, perk.symbol, UIData.perkSymbolSize, Color.white, true);
		symbol.transform.localPosition = Vector2.up * 8f;
		this.perk = perk;
		this.onClicked = onClicked;
		this.onMouseover = onMouseover;
		Button button = base.gameObject.AddComponent<Button>();
		button.onClick.AddListener(OnClicked);
	}

	private void OnClicked()
	{
		onClicked(perk);
		MasterAudio.PlaySound("Click 02");
		MasterAudio.PlaySound("Room Power On");
	}

	public void OnSelect(BaseEventData eventData)
	{
		onMouseover(perk);
		// Cancelling first stops a running shrink tween from fighting this grow when focus moves
		// quickly between perks.
		LeanTween.cancel(base.gameObject);
		LeanTween.scale(base.gameObject, Vector3.one * 1.15f, 0.05f).setEase(LeanTweenType.easeInOutCubic);
		MasterAudio.PlaySound("Click 03");
	}

	public void OnDeselect(BaseEventData eventData)
	{
		LeanTween.cancel(base.gameObject);
		LeanTween.scale(base.gameObject, Vector3.one, 0.05f).setEase(LeanTweenType.easeInOutCubic);
	}

	/// <summary>
	/// Pointer events route through the select handlers, so mouse hover and controller focus share
	/// one highlight path and sound.
	/// </summary>
	public void OnPointerEnter(PointerEventData eventData)
	{
		OnSelect(eventData);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		OnDeselect(eventData);
	}
}
