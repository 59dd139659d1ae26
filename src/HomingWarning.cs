/*
 * Shows a blinking warning over the player's ship while the closest homing projectile distance is
 * positive. Both its scale and its blink rate come from that distance.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HomingWarning : UIObject
{
	private Image image;

	private TextMeshProUGUI label;

	private void Awake()
	{
		image = GetComponentInChildren<Image>();
		label = GetComponentInChildren<TextMeshProUGUI>();
	}

	private void Update()
	{
		if (!(Object)base.player.Ship || base.player.Ship.State != Ship.StateTypes.Alive)
		{
			// With no living ship the method returns before changing visibility, so the image and
			// label keep their last state.
			return;
		}
		float closestHomingProjectileDistance = base.player.Ship.ClosestHomingProjectileDistance;
		if (closestHomingProjectileDistance > 0f)
		{
			base.transform.position = base.player.ui.WorldToCanvasPoint(base.player.Ship.transform.position);
			image.enabled = true;
			label.enabled = true;
			// The scale is the distance divided by 10 and clamped to 0.2–3, so a distance of 15
			// gives a scale of 1.5.
			image.transform.localScale = Vector3.one * Mathf.Clamp(closestHomingProjectileDistance / 10f, 0.2f, 3f);
			float blink = Mathf.Sin(Time.time / closestHomingProjectileDistance * 20f / 120f) / 2f + 0.5f;
			// Rounding turns the sine into a hard on/off blink, and a smaller distance makes the
			// sine advance faster.
			blink = Mathf.RoundToInt(blink);
			image.color = image.color.SetAlpha(blink);
			label.color = label.color.SetAlpha(blink);
		}
		else
		{
			image.enabled = false;
			label.enabled = false;
		}
	}
}
