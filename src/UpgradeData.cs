/*
 * Pickup asset that carries ship, tech and weapon modifiers; it is never auto-collected, is always
 * interactable and lit, and reports that it does not despawn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

[CreateAssetMenu]
public class UpgradeData : PickupData
{
	public ShipModifier shipModifier;
	public TechModifier techModifier;
	/// <summary>
	/// Data serialized under the name weaponModifer loads into this field.
	/// </summary>
	[FormerlySerializedAs("weaponModifer")]
	public WeaponModifier weaponModifier;

	public override PickupTypes Type { get { return PickupTypes.Upgrade; } }
	public override bool IsAutoPickup(Ship ship) { return false; }
	public override bool IsInteractable { get { return true; } }
	public override bool UseLight { get { return true; } }
	public override bool Despawns { get { return false; } }

	public override List<string> Description
	{
		get
		{
			// The same buffer is cleared and refilled on every read, so a list kept from an
			// earlier read changes on the next one.
			stringBuffer.Clear();
			stringBuffer.AddRange(shipModifier.GetBonusStrings(1));
			stringBuffer.AddRange(techModifier.GetBonusStrings(1));
			stringBuffer.AddRange(weaponModifier.GetBonusStrings(1));
			return stringBuffer;
		}
	}
}
