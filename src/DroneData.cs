/*
 * Drone pickup settings: model, colour, rotation and the buff it grants. It is auto-picked only
 * while the ship's drone slot is empty.
 */
using UnityEngine;

[CreateAssetMenu]
public class DroneData : PickupData {

	public MeshData droneModel;
	public SColor color;
	public Vector3 rotationDir;
	public bool directional;
	public BuffData buffData;

	public override PickupTypes Type => PickupTypes.Drone;
	public override bool IsAutoPickup(Ship ship) => !ship.Drone.DroneData;
	public override bool IsInteractable => true;
	public override bool UseLight => true;
	public override bool Despawns => false;
}
