/*
 * Builds a text row with a name and a value, set to a preferred height of 7.5 for a layout group,
 * with the value placed 60 units right of the name.
 */
using UnityEngine;
using UnityEngine.UI;

public class HProperty : MonoBehaviour
{
	private HLabel labelName;

	private HLabel labelValue;

	public static HProperty Create(Transform parent)
	{
		HProperty obj = new GameObject("HProperty").AddComponent<HProperty>();
		obj.transform.SetParent(parent, false);
		obj.Init();
		return obj;
	}

	private void Init()
	{
		RectTransform rectTransform = base.gameObject.AddComponent<RectTransform>();
		base.gameObject.AddComponent<LayoutElement>().preferredHeight = 7.5f;
		labelName = HLabel.CreateText(base.transform, string.Empty, HLabel.Alignments.Left);
		labelValue = HLabel.CreateText(base.transform, string.Empty, HLabel.Alignments.Left);
		labelValue.transform.localPosition += Vector3.right * 60f;
	}

	public void Set(string name, float value)
	{
		labelName.SetText(name);
		// Only whole numbers are shown; Mathf.RoundToInt rounds halves to even, so 2.5 shows 2 and
		// 3.5 shows 4.
		labelValue.SetText(Mathf.RoundToInt(value).ToString());
	}

	public void Set(string name, bool value)
	{
		labelName.SetText(name);
		labelValue.SetText(string.Empty);
	}
}
