/*
 * Creates a text label under this object when the pointer enters and destroys it on exit, playing
 * a click sound each time. The label text is whatever Init stored.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class HTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	private HLabel label;
	private string text;

	private void Init(string text)
	{
		this.text = text;
	}
	public void OnPointerEnter(PointerEventData pointerEventData)
	{
		label = HLabel.CreateText(transform, text, HLabel.Alignments.Left);
		MasterAudio.PlaySound("Click 02");
	}
	public void OnPointerExit(PointerEventData pointerEventData)
	{
		// This relies on OnPointerEnter having created the label first.
		Destroy(label.gameObject);
		MasterAudio.PlaySound("Click 02");
	}
}
