/*
 * Pickup data asset for keys, creatable from the asset menu: always auto-collected, not
 * interactable, lit, and never despawning.
 */
using UnityEngine;

[CreateAssetMenu]
public class KeyData : PickupData
{
	public KeyData()
	{
	}

	public override PickupTypes Type
	{
		get { return PickupTypes.Key; }
	}

	public override bool IsAutoPickup(Ship ship)
	{
		return true;
	}

	public override bool IsInteractable
	{
		get { return false; }
	}

	public override bool UseLight
	{
		get { return true; }
	}

	public override bool Despawns
	{
		get { return false; }
	}
}
