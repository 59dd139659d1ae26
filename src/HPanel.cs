/*
 * Keeps its RectTransform sized each late update to the linked label's width and height plus
 * panelSpacing, using the label's pivot.
 */
using UnityEngine;
using UnityEngine.UI;

public class HPanel : MonoBehaviour
{
	private Image image;

	private HLabel label;

	private RectTransform rect;

	private void Init(HLabel label)
	{
		this.label = label;
		rect = base.gameObject.AddComponent<RectTransform>();
		rect.pivot = label.Pivot;
	}

	private void LateUpdate()
	{
		rect.sizeDelta = new Vector2(label.Width, label.Height) + Vector2.one * UIData.panelSpacing;
	}
}
