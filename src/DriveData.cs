/*
 * Drive pickup that is never auto-picked and does not despawn.
 */
using UnityEngine;

[CreateAssetMenu]
public class DriveData : PickupData {
	
	public DriveTypes DriveType;

	public override PickupTypes Type => PickupTypes.Drive;
	public override bool IsAutoPickup(Ship ship) => false;
    public override bool IsInteractable => true;
    public override bool UseLight => true;
	public override bool Despawns => false;
}
