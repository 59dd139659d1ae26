/*
 * Tracks what one AI sensor knows about one target ship, found by id. Update resolves the id,
 * recomputes distance, angle, sight, hearing and whether the target sees and aims at the sensor,
 * and refreshes last-known position and contact time from direct contact or a newer network link.
 * Set and DamageUpdate feed last-known data from elsewhere; an unresolved id marks the record
 * invalid but keeps old values.
 */
using System;
using UnityEngine;

[Serializable]
public class TargetData
{
	public int id = -1;
	private bool isVisible;
	public bool IsVisible { get { return isVisible; } }

	private bool isAudible;
	public bool IsAudible { get { return isAudible; } }

	private bool isVisibleToTarget;
	public bool IsVisibleToTarget { get { return isVisibleToTarget; } }

	public bool IsAimingAtMe { get; private set; }

	private WeaponFire lastPrimaryFire = new WeaponFire();
	public WeaponFire LastPrimaryFire { get { return lastPrimaryFire; } }

	private WeaponFire lastSecondaryFire = new WeaponFire();
	public WeaponFire LastSecondaryFire { get { return lastSecondaryFire; } }

	private WeaponFire lastOrbitorFire = new WeaponFire();
	public WeaponFire LastOrbitorFire { get { return lastOrbitorFire; } }

	private WeaponFire lastTurretFire = new WeaponFire();
	public WeaponFire LastTurretFire { get { return lastTurretFire; } }

	private float lastDistance;
	public float LastDistance { get { return lastDistance; } }

	private float lastAngle;
	public float LastAngle { get { return lastAngle; } }

	private float distance;
	public float Distance { get { return distance; } }

	private float angle;
	public float Angle { get { return angle; } }

	private Transform transform;
	public Transform Transform { get { return transform; } }

	private Ship ship;
	public Ship Ship { get { return ship; } }

	private bool isValid;
	public bool IsValid { get { return isValid; } }

	private Vector3 lastPosition;
	public Vector3 LastPosition { get { return lastPosition; } }

	private float lastContactTime;
	public float TimeSinceContact { get { return Time.time - lastContactTime; } }

	public void Update(AIShip sensor, bool useSatelliteLink = false)
	{
		ship = Entity.Get(id) as Ship;

		if (ship)
		{
			transform = ship.transform;

			distance = (sensor.transform.position - ship.transform.position).magnitude;
			angle = Vector3.Angle(sensor.transform.forward, ship.transform.position - sensor.transform.position);

			// Sight needs the target uncloaked and the sensor not blinded; a satellite link then
			// skips the line-of-sight check.
			isVisible = !Ship.IsCloaked && !sensor.Ship.IsBlinded && (useSatelliteLink || sensor.IsPositionVisible(ship.transform.position));

			// Points from the target to the sensor; used for hearing distance, the raycast and the
			// aiming test.
			var vectorToTarget = sensor.transform.position - Transform.position;

			var magnitudeToTarget = vectorToTarget.magnitude;

			// A blinded sensor hears only within 6 plus its own collision radius, e.g. 8 for
			// radius 2.
			var audioDistance = !sensor.Ship.IsBlinded ? sensor.hearingRange : 6f + sensor.Ship.CollisionRadius;

			// Both must hold: the target's noise reaches the sensor and the sensor's hearing
			// reaches the target; noise 20, distance 15, hearing 10 is not audible.
			isAudible = ship.NoiseRadius >= magnitudeToTarget && magnitudeToTarget <= audioDistance;

            var visionDistance = 32f;

            // The target sees the sensor only within 32 units and when a ray from the target
            // toward the sensor hits nothing on the fixed layer mask.
            if (magnitudeToTarget <= visionDistance)
            {
                isVisibleToTarget = !Physics.Raycast(Transform.position, vectorToTarget, vectorToTarget.magnitude, 65822);
            }
            else
            {
                isVisibleToTarget = false;
            }

			// Last-known data is refreshed on direct sight or sound, else copied from the network
			// link only when it tracks the same id with a newer contact.
			if (isVisible || isAudible)
			{
				lastAngle = Vector3.Angle(sensor.transform.forward, ship.transform.position - sensor.transform.position);
				lastPosition = transform.position;
				lastContactTime = Time.time;
			}
			else if (sensor.ReadsNetwork)
			{
				var link = sensor.Network.TargetData;

				if (link.id == id)
				{
					if (link.lastContactTime > lastContactTime)
					{
						lastPosition = link.lastPosition;
						lastContactTime = link.lastContactTime;
					}
				}
			}

			lastDistance = Vector3.Distance(sensor.transform.position, lastPosition);

			if (isVisibleToTarget)
			{
				// The aiming cone narrows with distance: 400/10 gives 40 degrees, 400/40 gives 10
				// clamped up to 20, and a distance of 0 gives infinity clamped to 160.
				float minAngle = 400f / lastDistance;
				minAngle = Mathf.Clamp(minAngle, 20, 160);

				IsAimingAtMe = Vector3.Angle(transform.forward, vectorToTarget) <= minAngle;
			}
			else
			{
				IsAimingAtMe = false;
			}

			if (IsVisible)
			{
				if (Ship.Primary)
				{
					lastPrimaryFire.Set(Ship.Primary.LastWeaponFire);
				}

				if (Ship.Secondary)
				{
					lastSecondaryFire.Set(Ship.Secondary.LastWeaponFire);
				}

				// Only a newer orbitor shot replaces the stored one, so the latest across all
				// orbitors is kept.
				Ship.GetOrbitors(o => 
				{
					if (o.Weapon.LastWeaponFire.LastFireTime > lastOrbitorFire.LastFireTime)
					{
						lastOrbitorFire.Set(o.Weapon.LastWeaponFire);
					}
				});
                
				// Turret weapons feed the same primary and secondary records, after the hull's own
				// weapons.
				foreach (var support in ship.Turrets)
				{
					if (support.Ship.Primary)
					{
						lastPrimaryFire.Set(support.Ship.Primary.LastWeaponFire);
					}

					if (support.Ship.Secondary)
					{
						lastSecondaryFire.Set(support.Ship.Secondary.LastWeaponFire);
					}
				}
			}

			isValid = true;
		}
		else
		{
			isValid = false;
		}
	}

	/// <summary>
	/// Counts a hit as contact at the target's current position; needs transform set by an earlier
	/// Update or Set.
	/// </summary>
	public void DamageUpdate()
	{
		lastContactTime = Time.time;
		lastPosition = transform.position;
	}

	/// <summary>
	/// Copies identity and last-known data from a valid record and ignores an invalid one;
	/// distance, angle, visibility and fire records keep their values until the next Update.
	/// </summary>
	public void Set(TargetData td)
	{
		if (!td.IsValid) { return; }

		id = td.id;
		ship = td.ship;
		transform = td.transform;
		lastPosition = td.lastPosition;
		lastContactTime = td.lastContactTime;
		isValid = td.isValid;
	}
}
