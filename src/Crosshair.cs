/*
 * For mouse players, places a crosshair at the cursor and an aim marker out along the ship's
 * facing, and fills two ammo gauges; under joystick input the object hides itself at start.
 */
using UnityEngine;
using UnityEngine.UI;

public class Crosshair : UIObject 
{
	public int test;
	[SerializeField]
	private Image crosshair;

	[SerializeField]
	private Image aim;

	[SerializeField]
	private Image ammoPrimary;

	[SerializeField]
	private Image ammoSecondary;

	private void Start()
	{
		if (player.inputType == InputTypes.Joystick)
		{
			gameObject.SetActive(false);
		}
	}

	private void LateUpdate()
	{
		var crossPos = player.ui.ViewportToCanvasPoint(player.ui.CursorPosition);

		crosshair.transform.position = crossPos;

		var aimPos = Camera.main.WorldToViewportPoint(player.Ship.transform.position);
		aimPos = player.ui.ViewportToCanvasPoint(aimPos);
		// The z is copied from the crosshair so both aim points lie in one canvas plane before
		// they are subtracted.
		aimPos.Set(aimPos.x, aimPos.y, crossPos.z);

		var aimDir = Camera.main.WorldToViewportPoint(player.Ship.transform.position + player.Ship.transform.forward);
		aimDir = player.ui.ViewportToCanvasPoint(aimDir);
		aimDir.Set(aimDir.x, aimDir.y, crossPos.z);
		// Only the on-screen direction of the ship's forward is kept; the marker sits half the
		// screen height away from the ship's projected position.
		aimDir = (aimDir - aimPos).normalized * Screen.height / 2f;

		aim.transform.position = aimPos + aimDir;

		//Set ammo
		var primaryWeapon = player.Ship.Primary;
		// With no weapon, or less than its minimum ammo, the gauge shows empty.
		if (primaryWeapon && primaryWeapon.HasMinimumAmmo)
		{
			ammoPrimary.fillAmount = primaryWeapon.AmmoPercent;
		}
		else
		{
			ammoPrimary.fillAmount = 0;
		}

		var secondaryWeapon = player.Ship.Secondary;
		if (secondaryWeapon && secondaryWeapon.HasMinimumAmmo)
		{
			ammoSecondary.fillAmount = secondaryWeapon.AmmoPercent;
		}
		else
		{
			ammoSecondary.fillAmount = 0;
		}
	}
}
