/*
 * Caches the Image on its own object in Awake; each late update reads the player's ship secondary
 * weapon.
 */
using UnityEngine;
using UnityEngine.UI;

public class HomingIndicator : UIObject
{
	private Image indicator;

	private float lastLockOnTime;

	private GameObject lastHomingTarget;

	private float lockOnTweenDuration = 0.35f;

	private void Awake()
	{
		indicator = GetComponent<Image>();
	}

	private void LateUpdate()
	{
		Weapon secondary = base.player.Ship.Secondary;
	}
}
