/*
 * Timed effect tied to a ship by ID. Create takes it from the entity pool, and Init parents it to
 * the ship, registers it, adds the data's modifiers and sets the remaining lifetime to the
 * duration. Each frame Update reapplies cloak and shield, pays hull and matter bonuses once per
 * bonusInterval and counts the lifetime down. Despawning takes the modifiers back off the ship if
 * it still exists.
 */
using UnityEngine;

public class Buff : Entity {
	/// <summary>
	/// Runs from 1 at the start down to 0 at expiry.
	/// </summary>
	public float LifetimePercent => lifetime / BuffData.duration;
	/// <summary>
	/// Resolved again through Get on every access rather than held.
	/// </summary>
	private Ship Ship => Get(shipID) as Ship;
	private int shipID;
	private float bonusTimer;
	private float lifetime;

	public BuffData BuffData {get; private set;}

	public static Buff Create(int ship, BuffData buffData){
		var buff = PoolHelper.Get(PoolHelper.Types.Entities)
			.Spawn(PooledAssets.Buff)
			.GetComponent<Buff>();
		buff.Init(ship, buffData);
		return buff;
	}

	private void Init(int ship, BuffData buffData){
		shipID = ship;
		BuffData = buffData;
		// With no ship to attach to, the buff goes straight back to the pool.
		if(!Ship){
			Despawn();
			return;
		}
		Ship.AddBuff(ID);
		transform.SetParent(Ship.transform, false);
		lifetime = buffData.duration;
		ApplyModifiers();
		UpdateStates();
	}

	private void Update() {

		if(!Ship){
			Despawn();
			return;
		}

		bonusTimer -= Time.deltaTime;
		// bonusTimer starts at 0, so the first bonus is paid on the first frame.
		if(bonusTimer <= 0){
			ApplyBonus();
			bonusTimer = BuffData.bonusInterval;
		}

		UpdateStates();
		lifetime -= Time.deltaTime;
		if(lifetime <= 0){
			Despawn();
		}
	}

	private void ApplyBonus(){
		if(BuffData.hullBonus > 0){
			// Bonuses are per-second rates scaled by the 0.5 s interval, so a hullBonus of 4
			// repairs 2 per tick.
			Ship.Repair(BuffData.hullBonus * BuffData.bonusInterval);
		}
		if(BuffData.matterBonus > 0){
			Ship.Materialize(BuffData.matterBonus * BuffData.bonusInterval);
		}
	}

	private void UpdateStates(){
		if(BuffData.cloak){
			Ship.Cloak();
		}
		if(BuffData.shield){
			Ship.Shield();
		}
	}

	private void ApplyModifiers(){
		Ship.AddShipModifier(BuffData.shipModifier);
		Ship.AddWeaponModifier(BuffData.weaponModifier);
	}

	private void RemoveModifiers(){
		Ship.RemoveShipModifier(BuffData.shipModifier);
		Ship.RemoveWeaponModifier(BuffData.weaponModifier);
	}

	protected override void OnDespawned()
	{
		base.OnDespawned();
		bonusTimer = 0;
		// A ship that is gone keeps no modifiers to take back.
		if(Ship){
			RemoveModifiers();
		}
	}
}
