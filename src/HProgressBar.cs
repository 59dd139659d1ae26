/*
 * Renders a horizontal filled bar with a glow and a sliced frame 5 units larger than the bar.
 * SetValue sets the fill at once and resizes the glow when the value changes. LerpValue(float)
 * only stores a target, which the parameterless LerpValue moves the fill toward.
 */
using UnityEngine;
using UnityEngine.UI;

public class HProgressBar : MonoBehaviour
{
	private Image bar;

	private HGlow barGlow;

	private HImage container;

	private float valueBuffer;

	public static HProgressBar Create(Transform parent, Vector2 size, Color color)
	{
		HProgressBar obj = new GameObject("HProgressBar").AddComponent<HProgressBar>();
		obj.transform.SetParent(parent, false);
		obj.Init(size, color);
		return obj;
	}

	private void Init(Vector2 size, Color color)
	{
		bar = base.gameObject.AddComponent<Image>();
		bar.sprite = UIResources.ProgressBar;
		bar.rectTransform.sizeDelta = size;
		bar.color = color;
		bar.type = Image.Type.Filled;
		bar.fillMethod = Image.FillMethod.Horizontal;
		bar.fillOrigin = 0;
		bar.fillAmount = 0f;
		barGlow = HGlow.Create(base.transform, Vector2.zero);
		container = HImage.Create(base.transform, UIResources.Container, size + Vector2.one * 5f, false);
		container.SetType(Image.Type.Sliced);
		// A value of -1 marks that there is no target; the stepper ignores any target of zero or
		// below.
		valueBuffer = -1f;
	}

	private void LerpValue()
	{
		if (valueBuffer > 0f && bar.fillAmount != valueBuffer)
		{
			// Steps up to 4 fill units per second, so a full sweep from 0 to 1 takes a quarter
			// second.
			bar.fillAmount = Mathf.MoveTowards(bar.fillAmount, valueBuffer, 4f * Time.deltaTime);
		}
	}

	public void SetValue(float val)
	{
		if (bar.fillAmount != val)
		{
			bar.fillAmount = val;
			barGlow.SetSize(new Vector2(bar.rectTransform.sizeDelta.x * val, bar.rectTransform.sizeDelta.y) * 4f);
			// Centres the glow on the filled part: a bar 100 wide at 0.6 gives a glow 240 wide
			// moved 20 units left.
			barGlow.transform.localPosition = Vector3.left * bar.rectTransform.sizeDelta.x * (1f - val) * 0.5f;
		}
	}

	public void SetColor(Color color)
	{
		bar.color = color;
	}

	public void LerpValue(float val)
	{
		valueBuffer = val;
	}
}
