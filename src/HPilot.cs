/*
 * Drives a pilot choice card for one player, with a portrait and the pilot's name, level modifier,
 * passive bonus and primary and secondary weapon names stacked below. Clicking the card opens an
 * HSelector of all pilot portraits, or closes one that is already open. The selector's choice
 * comes back through OnPilotSelected, which stores the pilot on the player, refreshes the text
 * through SetPilot and invokes onSelect. Init picks the starting pilot through the same method, so
 * the card is filled before it is first shown.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HPilot : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
	private Image portrait;

	private HLabel labelName;

	private HLabel modifierLabel;

	private HLabel modifierDesc;

	private HLabel passiveLabel;

	private HLabel passiveDesc;

	private HLabel labelPrimary;

	private HLabel namePrimary;

	private HLabel labelSecondary;

	private HLabel nameSecondary;

	private List<HLabel> modiferValues = new List<HLabel>();

	private HSelector selector;

	private PilotData pilot;

	private TALSALIX.Player player;

	private System.Action onSelect;

	private List<PilotData> pilots;

	public static HPilot Create(TALSALIX.Player player, Transform parent, System.Action onSelect)
	{
		HPilot obj = new GameObject("HPilot").AddComponent<HPilot>();
		obj.transform.SetParent(parent, false);
		obj.Init(player, onSelect);
		return obj;
	}

	private void Init(TALSALIX.Player player, System.Action onSelect)
	{
		this.player = player;
		this.onSelect = onSelect;
		// The pilots are held as a list so that an index from the selector or from IndexOf maps
		// straight to a pilot; OnClicked builds the portraits in this same order.
		pilots = Singleton<GameManager>.Instance.GetGameData.Pilots.GetPilots();
		HBackground.Create(base.transform, new Vector2(400f, 450f));
		HGlow.Create(base.transform, new Vector2(50f, 50f) * 4f);
		base.gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(50f, 50f);
		portrait = new GameObject("Portrait").AddComponent<Image>();
		portrait.transform.SetParent(base.transform, false);
		portrait.rectTransform.sizeDelta = new Vector2(50f, 50f);
		HScanlines.Create(base.transform, new Vector2(50f, 50f), HScanlines.Types.Static);
		labelName = HLabel.CreateLabel(base.transform, string.Empty, HLabel.Alignments.Center);
		labelName.transform.localPosition += Vector3.down * 30f;
		modifierLabel = HLabel.CreateLabel(base.transform, Singleton<StringPool>.Instance.Get("UI", "tagLevelModifier"), HLabel.Alignments.Left);
		// Each heading sits 10 units under the text above it, and each text line sits 5 units
		// under its heading. The block starts 10 units under the name and 25 units left of centre.
		modifierLabel.transform.localPosition = labelName.transform.localPosition + Vector3.down * 5f * 2f + Vector3.left * 50f / 2f;
		modifierDesc = HLabel.CreateText(base.transform, string.Empty, HLabel.Alignments.Left);
		modifierDesc.transform.localPosition = modifierLabel.transform.localPosition + Vector3.down * 5f;
		passiveLabel = HLabel.CreateLabel(base.transform, Singleton<StringPool>.Instance.Get("UI", "tagPassive"), HLabel.Alignments.Left);
		passiveLabel.transform.localPosition = modifierDesc.transform.localPosition + Vector3.down * 5f * 2f;
		passiveDesc = HLabel.CreateText(base.transform, string.Empty, HLabel.Alignments.Left);
		passiveDesc.transform.localPosition = passiveLabel.transform.localPosition + Vector3.down * 5f;
		labelPrimary = HLabel.CreateLabel(base.transform, Singleton<StringPool>.Instance.Get("UI", "tagPrimary"), HLabel.Alignments.Left);
		labelPrimary.transform.localPosition = passiveDesc.transform.localPosition + Vector3.down * 5f * 2f;
		namePrimary = HLabel.CreateText(base.transform, string.Empty, HLabel.Alignments.Left);
		namePrimary.transform.localPosition = labelPrimary.transform.localPosition + Vector3.down * 5f;
		labelSecondary = HLabel.CreateLabel(base.transform, Singleton<StringPool>.Instance.Get("UI", "tagSecondary"), HLabel.Alignments.Left);
		labelSecondary.transform.localPosition = namePrimary.transform.localPosition + Vector3.down * 5f * 2f;
		nameSecondary = HLabel.CreateText(base.transform, string.Empty, HLabel.Alignments.Left);
		nameSecondary.transform.localPosition = labelSecondary.transform.localPosition + Vector3.down * 5f;
		Button button = base.gameObject.AddComponent<Button>();
		button.onClick.AddListener(OnClicked);
		// Keeps the player's existing pilot when there is one. Otherwise it picks a random index
		// from 0 to Count minus 1, since Random.Range with ints excludes the upper bound.
		int index = ((!player.PilotData) ? Random.Range(0, pilots.Count) : pilots.IndexOf(player.PilotData));
		OnPilotSelected(index);
	}

	private void SetPilot(PilotData pd)
	{
		portrait.sprite = pd.portrait;
		labelName.SetText(pd.Name);
		// Only the first string from each bonus is shown.
		modifierDesc.SetText(pd.levelBonus.ToStrings()[0]);
		passiveDesc.SetText(pd.passiveBonus.ToStrings()[0]);
		namePrimary.SetText(pd.primary.Name);
		nameSecondary.SetText(pd.secondary.Name);
	}

	private void OnClicked()
	{
		if (selector)
		{
			// Closing the selector this way shows the portrait again without picking a pilot.
			Object.Destroy(selector.gameObject);
			portrait.enabled = true;
		}
		else
		{
			List<Sprite> list = new List<Sprite>();
			foreach (PilotData pilot in pilots)
			{
				list.Add(pilot.portrait);
			}
			// Passing the current pilot's index opens the selector on the pilot already chosen.
			int startIndex = pilots.IndexOf(this.pilot);
			selector = HSelector.Create(base.transform, list, startIndex, OnPilotSelected);
			// The portrait is hidden while the selector's own portraits are on screen.
			portrait.enabled = false;
		}
		MasterAudio.PlaySound("Click 02");
	}

	public void OnSelect(BaseEventData eventData)
	{
		// Only the portrait is scaled, not the whole card, so the text block stays in place while
		// highlighted.
		LeanTween.cancel(portrait.gameObject);
		LeanTween.scale(portrait.gameObject, Vector3.one * 1.15f, 0.05f).setEase(LeanTweenType.easeInOutCubic);
		MasterAudio.PlaySound("Click 03");
	}

	public void OnDeselect(BaseEventData eventData)
	{
		LeanTween.cancel(portrait.gameObject);
		LeanTween.scale(portrait.gameObject, Vector3.one, 0.05f).setEase(LeanTweenType.easeInOutCubic);
	}

	/// <summary>
	/// Pointer enter and exit reuse the select handlers, so mouse hover and controller focus look
	/// and sound alike.
	/// </summary>
	public void OnPointerEnter(PointerEventData eventData)
	{
		OnSelect(eventData);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		OnDeselect(eventData);
	}

	private void OnPilotSelected(int index)
	{
		PilotData pilotData = pilots[index];
		// Picking the same pilot again skips the write to the player and the text refresh, but
		// still shows the portrait and fires onSelect.
		if (pilot != pilotData)
		{
			pilot = pilotData;
			player.PilotData = pilotData;
			SetPilot(pilotData);
		}
		portrait.enabled = true;
		onSelect();
	}
}
