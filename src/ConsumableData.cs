/*
 * Pickup holding a buff that Activate starts on the given ship ID. It is auto-picked only while
 * the ship holds no consumable.
 */
using UnityEngine;

[CreateAssetMenu]
public class ConsumableData : PickupData {

	public BuffData buffData;
	public string activationSound;

	public override PickupTypes Type => PickupTypes.Consumable;
	public override bool IsAutoPickup(Ship ship) => !ship.Consumable;
	public override bool IsInteractable => true;
	public override bool UseLight => true;
	public override bool Despawns => false;

	public void Activate(int ship){
		Buff.Create(ship, buffData);
	}
}
