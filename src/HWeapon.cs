/*
 * Displays one of a ship's weapon slots as a small panel: name, damage modifier, matter cost and
 * tech symbol. Create stores the ship and slot, and Init lays out the caption labels in a column
 * with value labels beside them, then fills every value. The Weapon property re-reads the slot on
 * each access, so each public Update method can be called again to refresh its value after the
 * weapon or its stats change.
 */
using UnityEngine;
using UnityEngine.UI;

public class HWeapon : MonoBehaviour
{
	private HLabel labelName;
	private HLabel valueName;
	private HLabel labelDamage;
	private HLabel valueDamage;
	private HLabel labelCost;
	private HLabel valueCost;

	private HImage symbolTech;

	private HProgressBar barPower;

	private WeaponClass weaponClass;

	private Ship ship;

	/// <summary>
	/// Returns null for any class other than Primary or Secondary; the Update methods dereference
	/// the result, so the panel needs one of those two.
	/// </summary>
	private Weapon Weapon
	{
		get
		{
			switch (weaponClass)
			{
				case WeaponClass.Primary: return ship.Primary;
				case WeaponClass.Secondary: return ship.Secondary;
				default: return null;
			}
		}
	}

	public static HWeapon Create(Transform parent, Ship ship, WeaponClass weaponClass)
	{
		var instance = new GameObject("HWeapon").AddComponent<HWeapon>();
		instance.transform.SetParent(parent, false);
		instance.Init(ship, weaponClass);
		return instance;
	}

	private void Init(Ship ship, WeaponClass weaponClass)
	{
		this.ship = ship;
		this.weaponClass = weaponClass;

		labelName = HLabel.CreateLabel(transform, weaponClass == WeaponClass.Primary ? "PRIM" : "SEC", HLabel.Alignments.Left);

		labelDamage = HLabel.CreateLabel(transform, "DMG", HLabel.Alignments.Left);
		// Caption rows are stacked 5 units apart, starting from the name label's default position.
		labelDamage.transform.localPosition = labelName.transform.localPosition + Vector3.down * 5;

		labelCost = HLabel.CreateLabel(transform, "COST", HLabel.Alignments.Left);
		labelCost.transform.localPosition = labelDamage.transform.localPosition + Vector3.down * 5;

		valueName = HLabel.CreateText(transform, string.Empty, HLabel.Alignments.Left);
		// Each value sits 23.5 units to the right of its caption.
		valueName.transform.localPosition = labelName.transform.localPosition + Vector3.right * 23.5f;

		valueDamage = HLabel.CreateText(transform, string.Empty, HLabel.Alignments.Left);
		valueDamage.transform.localPosition = labelDamage.transform.localPosition + Vector3.right * 23.5f;

		valueCost = HLabel.CreateText(transform, string.Empty, HLabel.Alignments.Left);
		valueCost.transform.localPosition = labelCost.transform.localPosition + Vector3.right * 23.5f;

		// The symbol is 5 × 2.25 = 11.25 units square and sits 32.5 units right of the damage
		// value.
		symbolTech = HImage.Create(transform, null, 5 * Vector2.one * 2.25f, Color.white, true);
		symbolTech.transform.localPosition = valueDamage.transform.localPosition + Vector3.right * 32.5f;

		// The values are filled only after every label exists, because each Update method writes
		// into one of them.
		UpdateWeapon();
		UpdateTech();
		UpdateDamage();
		UpdateCost();
	}

	public void UpdateWeapon()
	{
		valueName.SetText(Weapon.WeaponData.NameShort);
	}

	public void UpdateTech()
	{
		symbolTech.SetImage(UIResources.GetTechSymbol(Weapon.WeaponData.techType));
	}

	public void UpdateDamage()
	{
		float damageMod = Weapon.GetWeaponMod().damage;
		// The modifier is added to a base of 1 and shown as a percentage; for example 0.25 shows
		// 125% and −0.1 shows 90%.
		valueDamage.SetText($"{Mathf.RoundToInt((1f + damageMod) * 100)}%");
	}

	public void UpdateCost()
	{
		valueCost.SetText(Weapon.MatterCostDisplayed.ToString());
	}
}
