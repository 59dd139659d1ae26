/*
 * Pooled emitter that turns a data or credits amount into a stream of bonus pickups, about eight a
 * second. Each pickup's value is reported to the level and deducted, and the emitter returns to
 * the pool once nothing is left.
 */
using UnityEngine;

public class DataSpray : MonoBehaviour {
	private const float spawnRate = 8f;
	private float bonus;
	private float spawnTimer;
	private Type type;

	public enum Type{
		Data,
		Credits,
	}

	public static void Create(Vector3 pos, float bonus, Type type){
		Create(pos, null, bonus, type);
	}

	public static void Create(Vector3 pos, Transform parent, float bonus, Type type){
		var prefab = PooledAssets.DataSpray;
		var dataSpray = PoolHelper.Get(PoolHelper.Types.Entities)
			.Spawn(prefab, pos, Quaternion.identity, parent)
			.GetComponent<DataSpray>();
		dataSpray.bonus = bonus;
		dataSpray.type = type;
	}

	private void Update() {
		
		if(bonus > 0){
			spawnTimer -= Time.deltaTime;
			if(spawnTimer <= 0){
				// Base gap is 1/8 = 0.125 s, scaled by RndHelper.Mod(.5f).
				spawnTimer = 1f / spawnRate * RndHelper.Mod(.5f);
				BonusData bonusData = null;
				switch (type)
				{
					case Type.Data:
						bonusData = Loot.Instance.GetDataPrefab(bonus);
						Composer.Level.AddDroppedData((int)bonusData.bonusValue);
						break;
					case Type.Credits:
						bonusData = Loot.Instance.GetCreditsPrefab(bonus);
						Composer.Level.AddDroppedCredts((int)bonusData.bonusValue);
						break;
				}
				// Each spawn subtracts the chosen pickup's value, so 30 drawn as 10-value pickups
				// ends after three spawns.
				bonus -= bonusData.bonusValue;
				var pickup = Pickup.Create(bonusData, transform.position, null);
				pickup.Rigidbody.velocity = Pickup.RandomDropVelocity;
				FXExplosion.CreateFast(transform.position, Vector3.up, null, 3f);
			}
		}
		else{
			PoolHelper.Get(PoolHelper.Types.Entities).Despawn(transform);
		}
	}

	private void OnDetach() {
		transform.parent = null;
	}

	/// <summary>
	/// Clears state so a reused instance starts with no amount and fires on its first frame.
	/// </summary>
	private void OnDespawned() {
		transform.parent = null;
		bonus = 0;
		spawnTimer = 0;
	}
}
