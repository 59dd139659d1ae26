/*
 * Base for room objects that start inactive and are switched on later. Init stores the room and
 * calls Activate if the spawn roll passes and startActive is set. Activate rolls activationChance
 * and then enables the object. It calls OnActivated at once or, if delay is positive, from
 * LateUpdate once the delay has run out while the room is awake.
 */
using System;
using UnityEngine;

public abstract class RObject : MonoBehaviour
{
	public bool startActive;
	public int cascadeIndex;
	public bool lateSpawn;
	public float delay;
	float delayTimer;

	[SerializeField, Range(0, 1)]
	private float spawnChance = 1f;
	[SerializeField, Range(0, 1)]
	private float activationChance = 1f;

	protected Room room;

	protected virtual void Awake()
	{
		gameObject.SetActive(false);
	}

	public virtual void Init(Room room)
	{
		this.room = room;

		if (RndHelper.Bool(spawnChance))
		{
			if (startActive)
			{
				Activate();
			}
		}
	}

	protected virtual void LateUpdate()
	{
		// A sleeping room pauses the countdown. room is set by Init, which has to run before the
		// object is activated.
		if (room.IsSleeping) return;

		if (delayTimer > 0)
		{
			delayTimer -= Time.deltaTime;

			if (delayTimer <= 0)
			{
				OnActivated();
			}
		}
	}

    public void Activate()
	{
		// An activationChance of 0 returns without rolling.
		if (activationChance == 0 || !RndHelper.Bool(activationChance))
		{
			return;
		}

		gameObject.SetActive(true);

		if (delay > 0)
		{
			delayTimer = delay;
			// Setting delay to -1 makes it one-shot: when the timer expires it runs
			// OnActivated directly.
			delay = -1;
		}
		else
		{
			OnActivated();
		}
	}

	protected abstract void OnActivated();
}
