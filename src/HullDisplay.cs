/*
 * Moves a bar Image's fill amount toward the ship's hull fraction at up to 1.2 per second,
 * targeting empty when the ship is not alive. The bar blinks while the target is below a third.
 */
using UnityEngine;
using UnityEngine.UI;

public class HullDisplay : UIObject
{
	private Image bar;

	private void Start()
	{
		bar = GetComponent<Image>();
	}

	private void Update()
	{  
		if (player.Ship)
		{
			float fillTarget = (player.Ship.State != Ship.StateTypes.Alive ? 0 : player.Ship.HullPercent);
			bar.fillAmount = Mathf.MoveTowards(bar.fillAmount, fillTarget, 1.2f * Time.deltaTime);

			if (fillTarget < 0.33f)
			{
				// Sin(t·16) + 0.5 rounds to 1 while the sine is positive and to 0 otherwise, so
				// alpha switches between 0.5 and 0 in a cycle of about 0.39 seconds.
				bar.color = Singleton<GlobalColours>.Instance.GetColor(GlobalColours.Types.Hull).SetAlpha(0.5f * Mathf.RoundToInt(Mathf.Sin(Time.time * 16) + 0.5f));
			}
			else
			{
				bar.color = Singleton<GlobalColours>.Instance.GetColor(GlobalColours.Types.Hull).SetAlpha(0.5f);
			}
		}
	}
}
