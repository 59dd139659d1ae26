/*
 * Holds one drone's data and model for a ship. Activate spends it by starting its buff, flashing
 * at the model and clearing everything.
 */
using UnityEngine;

public class Drone{

	public DroneData DroneData {get; private set;}
	private Ship ship;
	private DroneModel droneModel;

	public void Init(DroneData droneData, Ship ship){
		// Clears any earlier drone first, so its model is despawned before a new one is made.
		Reset();
		DroneData = droneData;
		this.ship = ship;
		droneModel = DroneModel.Create(ship.ID, droneData);
	}

	public void Activate(){
		if(!DroneData){
			return;
		}
		Buff.Create(ship.ID, DroneData.buffData);
		FXFlash.Create(droneModel.transform.position, Vector3.up, null, 4, DroneData.color.Color);
		Reset();
	}

	public void Reset(){
		ship = null;
		if(droneModel){
			droneModel.Despawn();
			droneModel = null;
		}
		DroneData = null;
	}

}
