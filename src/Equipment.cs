/*
 * Base component for collectible items that move between dropped-in-world, picked-up, equipped and
 * unequipped states, raising EquipmentChanged on each transition. Instances come from the
 * "Equipment" pool through Create or CreateDrop. When a world model prefab is set, Dropped builds
 * that model and its glow, and it always adds a collider and rigidbody. Update and FixedUpdate
 * then drive bobbing, spinning, deceleration, pause handling and timed expiry. PickedUp hides the
 * visuals and freezes the body, and OnDespawned resets per-drop state so a pooled instance can be
 * reused.
 */
using System;
using System.Text;
using System.Collections.Generic;
using PathologicalGames;
using UnityEngine;
using UnityEngine.Serialization;

public abstract class Equipment : MonoBehaviour
{

	/// <summary>
	/// Localization keys looked up in the StringPool "Equipment" table; FormerlySerializedAs keeps
	/// values saved under the older field names.
	/// </summary>
	[SerializeField, FormerlySerializedAs("nameTag")]		private string tagName;
	[SerializeField, FormerlySerializedAs("nameShortTag")]	private string tagNameShort;
	[SerializeField, FormerlySerializedAs("equipmentDescription")]	private string tagDescription;

	public Sprite uiSprite = null;

	/// <summary>
	/// Shared by every instance and cleared at the start of each FormatKeywords call, so its
	/// contents only hold until the next call.
	/// </summary>
	private static StringBuilder sb = new StringBuilder();

	public float priceMod = 1.0f;

	/// <summary>
	/// Starts Inactive and is changed only by PickedUp, Equipped, Unequipped and Dropped.
	/// </summary>
	private State state = State.Inactive;

	[HideInInspector]
	public int price;

	/// <summary>
	/// Raised by Upgrade and lowered by Degrade, with no clamping; OnDespawned resets it to zero
	/// only when the item was Dropped.
	/// </summary>
	protected int curUpgradeLevel;

	public enum State
	{
		Inactive,
		Dropped,
		PickedUp,
		Equipped,
		Unequipped,
	}

	[HideInInspector]
	public abstract EquipmentTypes Type { get; }
	public abstract GlobalColours.Types ColorType { get; }

	public GameObject worldModelPrefab;

	private ParticleSystem worldModelGlow;
	/// <summary>
	/// Scale captured when the world model is first built; OnDespawned restores it because Expire
	/// shrinks the model.
	/// </summary>
	private Vector3 worldModelScale;

	public string pickupSound;
	public string computerSound;

	/// <summary>
	/// Randomised on each Dropped call: spin of 20 to 120 degrees per second and a bob frequency of
	/// 2 to 4.
	/// </summary>
	private float dropRotationSpeed;
	private float dropBobFreq;

	/// <summary>
	/// Either flag blocks pickup; Update clears pickupLock once a positive timer counts down to
	/// zero while Dropped.
	/// </summary>
	public bool pickupLock = false;
	public float pickupLockTimer = 0.0f;

	/// <summary>
	/// PickupPhysics clamps drop speed to pickupMaxVelocity and then removes pickupDecel units of
	/// speed per second; pickupDropSpeed is the lowest random scatter speed.
	/// </summary>
	public const float pickupDecel = 4.0f;
	public const float pickupDropSpeed = 3.3f;
	public const float pickupLifetime = 12.0f;
	public const float pickupMaxVelocity = 16.0f;

	/// <summary>
	/// Assigned to every instance in Awake and used as the OverlapSphere mask in PushPickups, so
	/// only these items get pushed.
	/// </summary>
	private const int pickupLayer = 13;

	[HideInInspector]
	public float dropLifetime = -1;
	protected float lifetime = 0.0f;
	[HideInInspector]
	public float pickupDelay;

	private ParticleSystem expireFx;
	/// <summary>
	/// Expire starts the fx and the shrinking when fewer than this many seconds remain.
	/// </summary>
	private float expireFxPreTime = 2.0f;

	private float drag = 3.0f;
	private float colliderRadius = 0.5f;

	/// <summary>
	/// Static table that GetAttributeBonus rebuilds on every call.
	/// </summary>
	private static WeightedList<AttributeBoni> attributeTable = new WeightedList<AttributeBoni>();

	private int id;
	/// <summary>
	/// Awake increments this, giving each instance a distinct id that offsets its bob phase.
	/// </summary>
	private static int nextId = 0;

	private Light worldLight;

	public enum AttributeBoni
	{
		Armor,
		Power,
		HullMax,
		ShieldMax,
		GoldPickup,
		HullPickup,
		ShieldPickup,
		AmmoMax
	}

	public struct AttributeUpgrade
	{
		public AttributeBoni type;
		public float value;
	}

	public delegate void EquipmentEvent(Equipment sender, EquipmentEventArgs e);
	public event EquipmentEvent EquipmentChanged;

	protected Equipment()
	{
	}

	/// <summary>
	/// Subclasses may override this to supply a different model; Dropped and PickedUp read this
	/// property rather than the field.
	/// </summary>
	protected virtual GameObject WorldModelPrefab { get { return worldModelPrefab; } }

	private Room _room;
	public Room Room
	{
		get { return _room; }
		private set { _room = value; }
	}

	private Ship _owner;
	public Ship Owner
	{
		get { return _owner; }
		set { _owner = value; }
	}

	private Equipment _prefabSource;
	public Equipment PrefabSource
	{
		get { return _prefabSource; }
	}

	protected GameObject worldModel;
	public GameObject WorldModel
	{
		get { return worldModel; }
	}

	private Rigidbody _rigidbody;
	public Rigidbody Rigidbody
	{
		get { return _rigidbody; }
		private set { _rigidbody = value; }
	}

	private SphereCollider _collider;
	public SphereCollider Collider
	{
		get
		{
			// Looked up lazily and cached, so a collider that AddCollider adds later is found on
			// the next access.
			if(!_collider)
			{
				_collider = GetComponent<SphereCollider>();
			}

			return _collider;
		}
	}

	public bool IsKinematic
	{
		// Reads false and ignores writes while no rigidbody exists.
		get { return Rigidbody && Rigidbody.isKinematic; }
		set
		{
			if(Rigidbody)
			{
				Rigidbody.isKinematic = value;
			}
		}
	}

	public virtual bool CanBeAttracted
	{
		get { return false; }
	}


	public void OnEquipmentChanged(EquipmentEventArgs e)
	{
		if(EquipmentChanged != null)
		{
			EquipmentChanged(this, e);
		}
	}

	public int UpgradeLevel
	{
		get { return curUpgradeLevel; }
	}

	public State CurState
	{
		get { return state; }
	}

	public virtual string EquipmentName
	{
		get { return Singleton<StringPool>.Instance.Get("Equipment", tagName).ToUpper(); }
	}

	public virtual string EquipmentNameShort
	{
		get { return Singleton<StringPool>.Instance.Get("Equipment", tagNameShort).ToUpper(); }
	}

	public virtual string EquipmentDescription
	{
		get { return GetDescription(); }
	}

	public virtual bool CanBeUpgraded
	{
		get { return false; }
	}

	public virtual bool CanBeDegraded
	{
		get { return false; }
	}

	public virtual int UpgradeCost
	{
		get { return 0; }
	}

	public bool IsPickupBlocked
	{
		// Same conditions as CanBePickedUp, without its Dropped state check.
		get { return pickupLock || pickupLockTimer > 0 || lifetime < pickupDelay; }
	}


	protected void Awake()
	{
		gameObject.layer = pickupLayer;

		id = nextId;
		nextId ++;
	}

	protected virtual void Update()
	{
		// While paused, lifetime and the lock timer stop advancing and the bob, spin and expiry
		// steps are skipped.
		if(GameManager.IsPaused) return;

		if(state == State.Dropped)
		{
			// lifetime only accrues while Dropped; pickupDelay, Expire and the expiry shrink all
			// read it.
			lifetime += Time.deltaTime;

			if(pickupLockTimer > 0)
			{
				pickupLockTimer -= Time.deltaTime;
				if(pickupLockTimer <= 0)
				{
					pickupLock = false;
				}
			}
		}

		Bob();
		Rotate();
		Expire();
	}

	protected virtual void FixedUpdate()
	{
		if(state == State.Dropped)
		{
			// Paused: remember the velocity and sleep the body so it holds still; the first
			// unpaused step wakes it and restores that velocity.
			if(GameManager.IsPaused)
			{
				if(!Rigidbody.IsSleeping())
				{
					lastVel = Rigidbody.velocity;
					Rigidbody.Sleep();
				}

				return;
			}
			else if(Rigidbody.IsSleeping() && lastVel != Vector3.zero)
			{
				Rigidbody.WakeUp();
				Rigidbody.velocity = lastVel;
				lastVel = Vector3.zero;
			}

			PickupPhysics();
		}
	}

	public string GetDescription(int valueMod = 1)
	{
		// An empty key skips the lookup.
		if(tagDescription == string.Empty) return string.Empty;

		string str = Singleton<StringPool>.Instance.Get("Equipment", tagDescription);
		return FormatKeywords(str, valueMod);
	}

	/// <summary>
	/// Copies s while removing each %key% span, percent signs included, and expects the percent
	/// signs to come in matched pairs; "Deals %dmg% damage" returns "Deals  damage".
	/// </summary>
	public string FormatKeywords(string s, int valueMod = 1)
	{
		sb.Remove(0, sb.Length); // Clear string builder.

		int start = 0;
		while(true)
		{
			int keyStart = s.IndexOf('%', start);
			if(keyStart >= 0)
			{
				keyStart++;

				// keyStart now points one past the '%', so the text before the marker is keyStart
				// - 1 - start characters long; with start 0 and '%' at index 6, Substring(0, 6) is
				// appended.
				sb.Append(s.Substring(start, keyStart - (start + 1)));

				int keyEnd = s.IndexOf('%', keyStart);
				string key = s.Substring(keyStart, keyEnd - keyStart);

				// Resume scanning after the closing '%'.
				start = keyEnd + 1;
			}
			else
			{
				sb.Append(s.Substring(start));
				break;
			}
		}

		return sb.ToString();
	}

	protected virtual int GetUpgradeCost(int upgradeLevel)
	{
		return 0;
	}

	public virtual bool CanBePickedUp(Ship collector)
	{
		// The base rules ignore collector; overrides may use it.
		if(CurState != State.Dropped) return false;
		if(lifetime < pickupDelay) return false;
		if(pickupLock) return false;
		if(pickupLockTimer > 0) return false;
		return true;
	}

	public string InteractionLabel
	{
		get { return EquipmentName;	}
	}

	public virtual string InteractionDescription
	{
		get { return EquipmentDescription; }
	}

	public virtual int InteractionCount
	{
		get { return 0; }
	}

	public int InteractionPrice
	{
		get { return 0; }
	}

	public virtual int InteractionPower
	{
		get { return -1; }
	}

	public virtual Sprite InteractionSymbol
	{
		get { return uiSprite; }
	}

	public virtual Sprite InteractionDescriptionSymbol
	{
		get { return null; }
	}

	public Transform Transform
	{
		get { return this.transform; }
	}

	public virtual bool IsInteractable(Ship interactor)
	{
		return CanBePickedUp(interactor);
	}

	public void Interact(Ship interactor, int action = -1)
	{
	}

	public virtual void PickedUp()
	{
		// Repeat calls do nothing and raise no event.
		if(state == State.PickedUp) return;

		// Only a dropped item has world visuals and a live body to shut down; coming from Equipped
		// or Unequipped changes only the state.
		if(state == State.Dropped)
		{
			if(WorldModelPrefab)
			{
				worldModel.SetActive(false);
			}

			if(worldLight)
			{
				worldLight.enabled = false;
			}

			if(worldModelGlow)
			{
				worldModelGlow.gameObject.SetActive(false);
			}

			// Stop and freeze the body so it cannot drift while carried; FreezePosition replaces
			// the Y-only lock that Dropped set.
			Rigidbody.velocity = Vector3.zero;
			Rigidbody.isKinematic = true;
			Rigidbody.constraints = RigidbodyConstraints.FreezePosition;

			Collider.enabled = false;

			DespawnExpireFx();
		}

		// A carried item belongs to no room; UpdateRoom only assigns one while Dropped.
		Room = null;
		state = State.PickedUp;

		OnEquipmentChanged(new EquipmentEventArgs(this, EquipmentEventTypes.PickedUp));
	}

	public virtual void Equipped()
	{
		if(state == State.Equipped) return;
		state = State.Equipped;

		OnEquipmentChanged(new EquipmentEventArgs(this, EquipmentEventTypes.Equipped));
	}

	public virtual void Unequipped()
	{
		// Unlike the other transitions, this one has no early return and raises its event even
		// when already Unequipped.
		state = State.Unequipped;

		OnEquipmentChanged(new EquipmentEventArgs(this, EquipmentEventTypes.Unequipped));
	}

	public virtual void Dropped()
	{
		if(state == State.Dropped) return;
		state = State.Dropped;

		// The world model and its glow are built once and reused on later drops of the same pooled
		// instance.
		if(WorldModelPrefab)
		{
			if(!worldModel)
			{
				worldModel = Instantiate(WorldModelPrefab, this.transform.position, Quaternion.identity);
				worldModel.transform.parent = this.transform;
				worldModelScale = worldModel.transform.localScale;

				worldModelGlow = Instantiate(Singleton<SharedAssets>.Instance.fx.pickupGlow, this.transform.position, Quaternion.identity, worldModel.transform);
				ParticleSystem[] pss = worldModelGlow.GetComponentsInChildren<ParticleSystem>();
				foreach(ParticleSystem particle in pss)
				{
					var mainMod = particle.main;
					// Tint each glow particle with the colour for ColorType while keeping the
					// prefab's own alpha.
					mainMod.startColor = Singleton<GlobalColours>.Instance.GetColor(ColorType).SetAlpha(mainMod.startColor.color.a);
					particle.Play();
				}
			}
			else
			{
				worldModel.SetActive(true);
				RefreshWorldGlow();
			}
		}

		// The collider and rigidbody persist across pickups, so these calls either re-enable or
		// create them.
		AddCollider();
		AddRigidbody();

		Rigidbody.isKinematic = false;
		// Motion is confined to the horizontal plane with no physics spin; Rotate animates the
		// world model's rotation separately.
		Rigidbody.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotation;

		dropRotationSpeed = UnityEngine.Random.Range(20.0f, 120.0f);
		dropBobFreq = UnityEngine.Random.Range(2.0f, 4.0f);

		OnEquipmentChanged(new EquipmentEventArgs(this, EquipmentEventTypes.Dropped));
	}

	private void UpdateRoom()
	{
		if(state != State.Dropped)
		{
			return;
		}

		// Keeps the previous room when GetNearest returns nothing.
		Room room = global::Room.GetNearest(transform.position);
		if(room) Room = room;
	}

	private void RefreshWorldGlow()
	{
		if(state == State.Dropped && worldModelGlow)
		{
			worldModelGlow.gameObject.SetActive(true);
			// Simulate(0) restarts the particle system from time zero before playing, so a reused
			// glow starts its cycle fresh.
			worldModelGlow.Simulate(0.0f);
			worldModelGlow.Play();
		}
	}

	private void AddCollider()
	{
		// A collider found here may have been disabled by PickedUp.
		if(!Collider)
		{
			SphereCollider c = gameObject.AddComponent<SphereCollider>();
			c.material = Singleton<SharedAssets>.Instance.fx.physicsMaterial;
			c.radius = colliderRadius;
		}
		else
		{
			Collider.enabled = true;
		}
	}

	private void AddRigidbody()
	{
		if(Rigidbody) return;

		// Created without gravity or drag; PickupPhysics supplies the slowdown instead.
		Rigidbody = gameObject.AddComponent<Rigidbody>();
		Rigidbody.useGravity = false;
		Rigidbody.drag = 0.0f;
		Rigidbody.velocity = Vector3.zero;
		Rigidbody.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotation;
		Rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
		Rigidbody.isKinematic = this.IsKinematic;
	}

	public virtual void Upgrade()
	{
		curUpgradeLevel++;
		OnEquipmentChanged(new EquipmentEventArgs(this, EquipmentEventTypes.Upgraded));
	}

	public virtual void Degrade()
	{
		curUpgradeLevel--;
		OnEquipmentChanged(new EquipmentEventArgs(this, EquipmentEventTypes.Degraded));
	}

	public virtual void Reset()
	{
	}

	public static string BonusTypeToString(BonusTypes bonusType)
	{
		// Each case looks up a localized label; any other bonus type yields an empty string.
		switch (bonusType)
		{
			case BonusTypes.Shield: 
				return Singleton<StringPool>.Instance.Get("Equipment", "tagBonusType001");
			case BonusTypes.Hull:
				return Singleton<StringPool>.Instance.Get("Equipment", "tagBonusType002");
			case BonusTypes.Fuel:
				return Singleton<StringPool>.Instance.Get("Equipment", "tagBonusType003");
		}

		return string.Empty;
	}

	private void PickupPhysics()
	{
		if(state != State.Dropped) return;

		Vector3 vel = Rigidbody.velocity;
		// A resting body is left alone.
		if(vel == Vector3.zero) return;

		// Decelerate
		vel = Vector3.ClampMagnitude(vel, pickupMaxVelocity);
		// Clamp to 16 units/s, then remove 4 units/s of speed per second; with no other forces, a
		// drop moving at 10 stops after 2.5 s.
		vel = Vector3.MoveTowards(vel, Vector3.zero, pickupDecel * Time.deltaTime);

		Rigidbody.velocity = vel;
	}

	private void Bob()
	{
		if(state != State.Dropped || !worldModel) return;

		// Vertical offset of up to 1/6 above or below the parent; adding id shifts the phase so
		// neighbouring drops do not bob in unison.
		float dec = (Mathf.Sin((id + Time.time) * dropBobFreq) / 6);
		worldModel.transform.localPosition = new Vector3(0.0f, dec, 0.0f);
	}

	private void Rotate()
	{
		if(state != State.Dropped || !worldModel) return;

		// Spin speeds up with movement: at 5 units/s the rate doubles, and at 10 units/s it
		// triples.
		float amt = dropRotationSpeed * Time.deltaTime * (1.0f + (Rigidbody.velocity.magnitude / 5.0f));
		Quaternion rot = Quaternion.Euler(Vector3.up * amt);
		worldModel.transform.rotation *= rot;
	}

	private void Expire()
	{
		// Items with no lifetime never expire.
		if(dropLifetime == -1 || state != State.Dropped) return;

		// With dropLifetime 12, the fx and shrinking begin once lifetime passes 10.
		if(dropLifetime - lifetime < expireFxPreTime)
		{
			// A few seconds before expiry, play an FX and scale the world model down.
			if(Singleton<SharedAssets>.Instance.fx.pickupExpire)
			{
				if(!expireFx)
				{
					// Spawned only once, parented to the item so it follows the drop.
					expireFx = PoolManager.Pools["FX"].Spawn(Singleton<SharedAssets>.Instance.fx.pickupExpire, transform.position, Quaternion.identity, transform);
				}
			}

			if(worldModel)
			{
				Vector3 scale = worldModel.transform.localScale;
				// Each frame eases the scale toward the current scale times the elapsed fraction,
				// so the model keeps shrinking; at lifetime 11 of 12 the target is about 92% of
				// the current scale.
				worldModel.transform.localScale = Vector3.Lerp(scale, scale * (lifetime / dropLifetime), Time.deltaTime * 4.0f);
			}
		}

		if(lifetime > dropLifetime)
		{
			DespawnExpireFx();
			// Returns the item to the "Equipment" pool.
			PoolManager.Pools["Equipment"].Despawn(transform);
		}
	}

	private void DespawnExpireFx()
	{
		if(!expireFx) return;

		// Unparent first so the fx does not stay under the item once it is back in the FX pool.
		expireFx.transform.parent = null;
		PoolManager.Pools["FX"].Despawn(expireFx.transform);
		expireFx = null;
	}

	public static void Despawn(Equipment e)
	{
	}

	public static Equipment Create(Equipment prefab, Vector3 pos)
	{
		Equipment ret = PoolManager.Pools["Equipment"].Spawn(prefab.transform, pos, Quaternion.identity).GetComponent<Equipment>();
		// Records the prefab this pooled instance was spawned from.
		ret._prefabSource = prefab;
		return ret;
	}

	public static Equipment CreateDrop(Equipment equipmentPrefab, Vector3 pos, float lifetime = -1, Ship source = null)
	{
		Equipment e = Create(equipmentPrefab, pos);
		e.dropLifetime = lifetime;
		// The item cannot be collected for its first 0.3 s.
		e.pickupDelay = 0.3f;
		e.Dropped();

		if(source)
		{
			// Inherit the source ship's velocity scaled by 3.3 * 4 / 64 (about 0.21), plus a
			// random scatter.
			e.Rigidbody.velocity = (source.Velocity * Equipment.pickupDropSpeed * 4.0f / 64.0f) + RandomDropVelocity;
		}

		return e;
	}

	public static Vector3 RandomDropVelocity
	{
		// Direction from RndHelper.OnUnitCircle with a speed between 3.3 and 6.6.
		get { return RndHelper.OnUnitCircle * UnityEngine.Random.Range(Equipment.pickupDropSpeed, 6.6f); }
	}

	public static void PushPickups(Vector3 pos, float radius, float force)
	{
		float sqrRad = radius * radius;

		int count = Physics.OverlapSphereNonAlloc(pos, radius, PhysicsHelper.cBuffers[0], 1 << pickupLayer);
		for(int i = 0; i < count; i++)
		{
			Collider c = PhysicsHelper.cBuffers[0][i];
			Rigidbody rb = c.GetComponent<Rigidbody>();

			Vector3 dif = c.transform.position - pos;
			// Falloff is linear in squared distance: at half the radius the impulse is 75% of
			// force, before the RndHelper.Mod factor.
			float dec = (1.0f - (dif.sqrMagnitude / sqrRad)) * force * RndHelper.Mod(0.3f);
			rb.AddForce(dif.normalized * dec, ForceMode.Impulse);
		}
	}

	public static AttributeUpgrade GetAttributeBonus(int level)
	{
		// Rebuilt on each call with an equal weight of 1 for all eight attributes.
		attributeTable.Clear();
		attributeTable.AddItem(AttributeBoni.Armor, 1.0f);
		attributeTable.AddItem(AttributeBoni.Power, 1.0f);
		attributeTable.AddItem(AttributeBoni.HullMax, 1.0f);
		attributeTable.AddItem(AttributeBoni.ShieldMax, 1.0f);
		attributeTable.AddItem(AttributeBoni.GoldPickup, 1.0f);
		attributeTable.AddItem(AttributeBoni.HullPickup, 1.0f);
		attributeTable.AddItem(AttributeBoni.ShieldPickup, 1.0f);
		attributeTable.AddItem(AttributeBoni.AmmoMax, 1.0f);

		AttributeUpgrade ret = new AttributeUpgrade();
		AttributeBoni r = attributeTable.GetRandomElement();
		float value = 0;

		// The value scales linearly with level: at level 3, Armor gives 3, HullMax gives 30,
		// GoldPickup gives 0.15, and ShieldPickup or AmmoMax give 0.3.
		if(r == AttributeBoni.Armor || r == AttributeBoni.Power)
		{
			value = level * 1.0f;
		}
		else if(r == AttributeBoni.HullMax || r == AttributeBoni.ShieldMax)
		{
			value = level * 10.0f;
		}
		else if(r == AttributeBoni.GoldPickup)
		{
			value = level * 0.05f;
		}
		else if(r == AttributeBoni.HullPickup || r == AttributeBoni.ShieldPickup)
		{
			value = level * 0.1f;
		}
		else if(r == AttributeBoni.AmmoMax)
		{
			value = level * 0.1f;
		}

		ret.type = r;
		ret.value = value;

		return ret;
	}

	public void Sleep()
	{
		this.gameObject.SetActive(false);
	}

	public void Wake()
	{
		this.gameObject.SetActive(true);
		RefreshWorldGlow();
	}

	void OnEnable()
	{
		// Restarts the glow whenever the object becomes active, provided the item is Dropped.
		RefreshWorldGlow();
	}

	protected virtual void OnSpawned()
	{
		// A spawn with no parent counts as a world drop; a later Dropped call from CreateDrop then
		// returns early.
		if(!transform.parent)
		{
			Dropped();
		}

		UpdateRoom();

		// Random head start of up to half of dropLifetime, taking its value when this runs; for 12
		// that is 0 to 6 s.
		lifetime = UnityEngine.Random.Range(0, dropLifetime * 0.5f);
	}

	private Vector3 lastVel;
	protected virtual void OnDespawned()
	{
		Room = null;

		// Upgrade level, lock, owner, model scale and velocity are reset only for dropped items;
		// the timer, kinematic flag, lifetime and saved velocity are reset in every case.
		if(state == State.Dropped)
		{
			curUpgradeLevel = 0;
			pickupLock = false;
			Owner = null;

			if(worldModel)
			{
				// Undo the shrinking from Expire so the next spawn starts at full size.
				worldModel.transform.localScale = worldModelScale;
			}

			Rigidbody.velocity = Vector3.zero;
		}

		pickupLockTimer = 0.0f;
		this.IsKinematic = false;

		lifetime = 0.0f;

		lastVel = Vector3.zero;

		OnEquipmentChanged(new EquipmentEventArgs(this, EquipmentEventTypes.Despawned));
	}
}
