/*
 * Spawns a pooled particle effect that follows a Ship while its convert timer is positive, tinted
 * by whether the ship is on the player's team. Emission pauses while the ship sleeps, and the
 * effect returns itself to the FX pool once the ship can't be found or the timer reaches zero.
 * Create spawns the effect and then calls Init, and every later check looks the ship up again
 * through the stored id.
 */
using UnityEngine;

public class FXConvert : MonoBehaviour
{
	ParticleSystem[] particles;

	// State

	int id;

	/// <summary>
	/// The lookup runs on every access, so an entity that is gone or is not a Ship yields null,
	/// which the checks below treat as gone.
	/// </summary>
	Ship Ship => Entity.Get(id) as Ship;

	// Init

	public static void Create (int id)
	{
		FXConvert fx = PoolHelper.Get(PoolHelper.Types.FX).Spawn(PooledAssets.Convert).GetComponent<FXConvert>();
		fx.Init(id);
	}

	void Awake ()
	{
		particles = GetComponentsInChildren<ParticleSystem>();
	}

	void Init (int id)
	{
		this.id = id;

		if (!Ship)
		{
			Despawn();
			return;
		}

		transform.position = Ship.transform.position;
		// Scale grows with the ship's radius; for example, radius 2 gives a scale of 2.5.
		transform.localScale = Vector3.one * (0.5f + Ship.CollisionRadius);

		Color c = Ship.Team == Composer.PlayerTeam ? Colors.UIPrimary.Color : Colors.EnemyCommon.primary.Color;

		foreach(ParticleSystem ps in particles)
		{
			ParticleSystem.MainModule main = ps.main;
			main.startColor = c;
		}
	}

	void LateUpdate ()
	{
		// Track a Ship
		if (Ship && Ship.ConvertTimer > 0)
		{
			if (Ship.IsSleeping)
			{
				foreach(ParticleSystem ps in particles)
				{
					if (ps.isPlaying)
						ps.Stop();
				}
			}
			else
			{
				foreach(ParticleSystem ps in particles)
				{
					if (!ps.isPlaying)
						ps.Play();
				}

				transform.position = Ship.transform.position + (Vector3.up * Ship.CollisionRadius);
			}
		}
		else Despawn();
	}

	// Events

	void Despawn ()
	{
		id = -1;
		
		foreach(ParticleSystem ps in particles)
		{
			ps.Stop();
		}

		PoolHelper.Get(PoolHelper.Types.FX).Despawn(transform);
	}
}
