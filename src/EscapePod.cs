/*
 * Equipment subtype that supplies only the escape pod type and the consumable-pickup colour,
 * inheriting all drop and pickup behaviour.
 */
using System;
using UnityEngine;

public class EscapePod : Equipment
{
	public EscapePod()
	{
	}

	public override GlobalColours.Types ColorType
	{
		get { return GlobalColours.Types.PickupConsumable; }
	}

	public override EquipmentTypes Type
	{
		get { return EquipmentTypes.EscapePod; }
	}
}
