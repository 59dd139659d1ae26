/*
 * Shows a pickup panel for plain pickups, weapons and interactables. Init builds a fixed pool of
 * 16 detail labels and 16 tag labels once. Each Display overload hides them, then fills them top
 * to bottom through SetPickupLabel and SetWeaponLabel, whose running indexes drive the vertical
 * layout. It then hangs the input hint under the last line shown. DisplayedPickup records the last
 * object passed to Display.
 */
using System.Collections.Generic;
using TALSALIX;
using UnityEngine;

public class HPickup : MonoBehaviour
{
	private HImage symbol;

	private RectTransform imageRoot;

	private RectTransform labelRoot;

	private Transform dummyRoot;

	private Weapon dummyWeapon;

	private HLabel labelName;

	private HLabel labelHint;

	/// <summary>
	/// The pool is sized by the list capacity, and Init fills it with exactly 16 labels. One
	/// Display may therefore set at most 16 detail lines, and the same holds for weaponLabels.
	/// </summary>
	private List<HLabel> pickupLabels = new List<HLabel>(16);

	/// <summary>
	/// Counts the detail lines shown since the last reset; it is both the next pool slot and the
	/// row used for placement.
	/// </summary>
	private int pickupLabelIndex;

	private List<HLabel> weaponLabels = new List<HLabel>(16);

	private int weaponLabelIndex;

	public Object DisplayedPickup { get; private set; }

	public static HPickup Create(Transform parent)
	{
		HPickup obj = new GameObject("HPickup").AddComponent<HPickup>();
		obj.transform.SetParent(parent, false);
		obj.Init();
		return obj;
	}

	private void Init()
	{
		imageRoot = new GameObject("Image Root").AddComponent<RectTransform>();
		imageRoot.SetParent(base.transform, false);
		labelRoot = new GameObject("Label Root").AddComponent<RectTransform>();
		labelRoot.SetParent(base.transform, false);
		labelName = HLabel.CreateWeapon(labelRoot, string.Empty, HLabel.Alignments.Left);
		labelHint = HLabel.CreateLabel(labelRoot, string.Empty, HLabel.Alignments.Left);
		symbol = HImage.Create(imageRoot, null, UIData.symbolSize * 2f, Color.white, true);
		symbol.transform.localPosition = Vector3.left * UIData.symbolSize.x;
		HGlow.Create(base.transform, Vector2.one * 400f);
		base.transform.localPosition = new Vector3(25f, -15f, 0f);
		// This is created as a scene root rather than under this panel and placed 1000 units down,
		// so OnDestroy has to remove it explicitly.
		dummyRoot = new GameObject("Dummy Root").transform;
		dummyRoot.transform.position = Vector3.down * 1000f;
		for (int i = 0; i < pickupLabels.Capacity; i++)
		{
			HLabel item = HLabel.CreateLabel(labelRoot, string.Empty, HLabel.Alignments.Left);
			pickupLabels.Add(item);
		}
		for (int j = 0; j < weaponLabels.Capacity; j++)
		{
			HLabel item2 = HLabel.CreateText(labelRoot, string.Empty, HLabel.Alignments.Left);
			weaponLabels.Add(item2);
		}
	}

	public void Display(PickupData pickup, PickupData comparedTo = null)
	{
		DisplayedPickup = pickup;
		labelName.SetText(pickup.Name);
		symbol.gameObject.SetActive(false);
		ResetPickupLabels();
		// Plain pickups always show this one detail line, so pickupLabelIndex is at least 1 when
		// the hint is placed from the pickup labels below.
		SetPickupLabel("TECH");
		ResetWeaponLabels();
		if (pickup.Type == PickupTypes.Upgrade)
		{
			UpgradeData upgradeData = pickup as UpgradeData;
			// Only the first bonus string of each modifier is shown, giving up to three tag lines
			// for an upgrade.
			List<string> bonusStrings = upgradeData.shipModifier.GetBonusStrings(1);
			if (bonusStrings.Count > 0)
			{
				SetWeaponLabel(bonusStrings[0]);
			}
			List<string> bonusStrings2 = upgradeData.techModifier.GetBonusStrings(1);
			if (bonusStrings2.Count > 0)
			{
				SetWeaponLabel(bonusStrings2[0]);
			}
			List<string> bonusStrings3 = upgradeData.weaponModifier.GetBonusStrings(1);
			if (bonusStrings3.Count > 0)
			{
				SetWeaponLabel(bonusStrings3[0]);
			}
		}
		Player player = Singleton<Composer>.Instance.Session.Players[0];
		labelHint.SetText("PRESS " + player.GetInputMap(InputAction.Interact) + " TO COLLECT");
		// The hint goes 10 units under the last tag line if any was shown, otherwise under the
		// last detail line.
		if (weaponLabelIndex > 0)
		{
			labelHint.transform.localPosition = weaponLabels[weaponLabelIndex - 1].transform.localPosition + Vector3.down * 5f * 2f;
		}
		else
		{
			labelHint.transform.localPosition = pickupLabels[pickupLabelIndex - 1].transform.localPosition + Vector3.down * 5f * 2f;
		}
	}

	public void Display(WeaponData pickup)
	{
		DisplayedPickup = pickup;
		labelName.SetText(pickup.Name);
		string empty = string.Empty;
		string tech = WeaponData.GetTech(pickup.techType);
		switch (pickup.weaponClass)
		{
		case WeaponClass.Primary:
			empty = Singleton<StringPool>.Instance.Get("UI", "tagPrimary");
			break;
		case WeaponClass.Secondary:
			empty = Singleton<StringPool>.Instance.Get("UI", "tagSecondary");
			break;
		}
		symbol.gameObject.SetActive(true);
		symbol.SetImage(UIResources.GetTechSymbol(pickup.techType));
		ResetPickupLabels();
		SetPickupLabel(tech + " " + empty);
		SetPickupLabel("Level " + pickup.level);
		// Weight is matched against the exact values 0, 1 and 2; any other value adds no weight
		// line.
		if (pickup.weaponWeight.value == 0f)
		{
			SetPickupLabel("Light");
		}
		else if (pickup.weaponWeight.value == 1f)
		{
			SetPickupLabel("Medium");
		}
		else if (pickup.weaponWeight.value == 2f)
		{
			SetPickupLabel("Heavy");
		}
		ResetWeaponLabels();
		if (pickup.bounceData != null)
		{
			if (pickup.bounceData.homing)
			{
				SetWeaponLabel("Smart Ricochet");
			}
			else if (pickup.bounceData.maxSurfaceAngle > 0f)
			{
				SetWeaponLabel("Glancing Ricochet");
			}
			else
			{
				SetWeaponLabel("Ricochet");
			}
		}
		// A weapon with fireData but no fragmentData is still tagged Fragment; Smart Fragment and
		// Airburst need fragmentData itself.
		if (pickup.fragmentData != null || pickup.fireData != null)
		{
			if (pickup.fragmentData != null && pickup.fragmentData.homing)
			{
				SetWeaponLabel("Smart Fragment");
			}
			else
			{
				SetWeaponLabel("Fragment");
			}
			if (pickup.fragmentData != null && pickup.fragmentData.airburst)
			{
				SetWeaponLabel("Airburst");
			}
		}
		if (pickup.homingData != null)
		{
			SetWeaponLabel("Homing");
		}
		if (pickup.areaOfEffectData != null)
		{
			SetWeaponLabel("Blast");
		}
		if (pickup.gravityWellData != null)
		{
			SetWeaponLabel("Gravity Well");
		}
		if (pickup.projectileCount > 1)
		{
			SetWeaponLabel("Burst");
		}
		if (pickup.weaponType == WeaponTypes.Beam)
		{
			SetWeaponLabel("Beam");
		}
		if (pickup.damageFlags.penetrate)
		{
			SetWeaponLabel("Pierce");
		}
		if (pickup.weaponFlags.charged)
		{
			SetWeaponLabel("Charged");
		}
		if (pickup.projectileData != null && pickup.projectileData.type == ProjectileTypes.Mine)
		{
			SetWeaponLabel("Mine");
		}
		if (pickup.projectileData != null && pickup.projectileData.type == ProjectileTypes.Grenade)
		{
			SetWeaponLabel("Grenade");
		}
		if (pickup.damageFlags.flash)
		{
			SetWeaponLabel("Blind");
		}
		if (pickup.damageFlags.freeze)
		{
			SetWeaponLabel("Freeze");
		}
		if (pickup.damageFlags.convert)
		{
			SetWeaponLabel("Convert");
		}
		Player player = Singleton<Composer>.Instance.Session.Players[0];
		labelHint.SetText("PRESS " + player.GetInputMap(InputAction.Interact) + " TO EQUIP");
		if (weaponLabelIndex > 0)
		{
			labelHint.transform.localPosition = weaponLabels[weaponLabelIndex - 1].transform.localPosition + Vector3.down * 5f * 2f;
		}
		else
		{
			labelHint.transform.localPosition = pickupLabels[pickupLabelIndex - 1].transform.localPosition + Vector3.down * 5f * 2f;
		}
	}

	public void Display(Interactable interactable)
	{
		DisplayedPickup = interactable;
		labelName.SetText(interactable.Label);
		symbol.gameObject.SetActive(false);
		ResetPickupLabels();
		ResetWeaponLabels();
		// This tag line makes weaponLabelIndex 1, so the hint is placed from the tag pool even
		// though no detail line is shown.
		SetWeaponLabel("Consumes 1 key");
		Player player = Singleton<Composer>.Instance.Session.Players[0];
		if (player.inputType == InputTypes.MouseKeyboard)
		{
			// The hint key here is fixed per input type instead of being read from the player's
			// input map as in the other overloads.
			labelHint.SetText("PRESS F TO ACTIVATE");
		}
		else
		{
			labelHint.SetText("PRESS A TO ACTIVATE");
		}
		if (weaponLabelIndex > 0)
		{
			labelHint.transform.localPosition = weaponLabels[weaponLabelIndex - 1].transform.localPosition + Vector3.down * 5f * 2f;
		}
		else
		{
			labelHint.transform.localPosition = pickupLabels[pickupLabelIndex - 1].transform.localPosition + Vector3.down * 5f * 2f;
		}
	}

	private void ResetPickupLabels()
	{
		foreach (HLabel pickupLabel in pickupLabels)
		{
			pickupLabel.gameObject.SetActive(false);
		}
		pickupLabelIndex = 0;
	}

	private void SetPickupLabel(string text)
	{
		pickupLabels[pickupLabelIndex].gameObject.SetActive(true);
		pickupLabels[pickupLabelIndex].SetText(text);
		// Detail lines start 7.5 units under the name and step down 5 units each, so index 0 sits
		// at the name minus 7.5 and index 2 at the name minus 17.5.
		Vector3 localPosition = labelName.transform.localPosition + Vector3.down * 5f * 1.5f + Vector3.down * pickupLabelIndex * 5;
		pickupLabels[pickupLabelIndex].transform.localPosition = localPosition;
		pickupLabelIndex++;
	}

	private void ResetWeaponLabels()
	{
		foreach (HLabel weaponLabel in weaponLabels)
		{
			weaponLabel.gameObject.SetActive(false);
		}
		weaponLabelIndex = 0;
	}

	private void SetWeaponLabel(string text)
	{
		weaponLabels[weaponLabelIndex].gameObject.SetActive(true);
		weaponLabels[weaponLabelIndex].SetText(text);
		// Tag lines hang from the last detail line shown, or from the name when there is none, and
		// step down 5 units each, with the first 5 units below its base. Each overload adds all
		// its detail lines before any tag line, and this placement depends on that order.
		Vector3 basePosition = (pickupLabelIndex > 0) ? pickupLabels[pickupLabelIndex - 1].transform.localPosition : labelName.transform.localPosition;
		Vector3 localPosition = basePosition + Vector3.down * (weaponLabelIndex + 1) * 5;
		weaponLabels[weaponLabelIndex].transform.localPosition = localPosition;
		weaponLabelIndex++;
	}

	private string GetRelativeValue(float val)
	{
		// Formats a multiplier as a signed percent: 1.25 gives +25%, 0.8 gives -20% (from -0.2 ×
		// 100 rounded), and exactly 1 gives a lone dash.
		int percent = Mathf.Abs(Mathf.RoundToInt((val - 1f) * 100f));
		if (val > 1f)
		{
			return "+" + percent + "%";
		}
		if (val < 1f)
		{
			return "-" + percent + "%";
		}
		return "-";
	}

	private Color GetRelativeColor(float relativeVal)
	{
		// Blends the negative colour scaled by the value with the positive colour divided by it.
		// At 1 both count fully; at 2 the negative doubles and the positive halves.
		return Colors.Negative.Color * relativeVal + Colors.Positive.Color * 1f / relativeVal;
	}

	private void OnDestroy()
	{
		// The weapon is despawned rather than destroyed when present. dummyRoot is a root object
		// outside this hierarchy, so destroying the panel does not take it along.
		if ((Object)dummyWeapon != (Object)null)
		{
			dummyWeapon.Despawn();
		}
		if ((Object)dummyRoot != (Object)null)
		{
			Object.Destroy(dummyRoot.gameObject);
		}
	}
}
