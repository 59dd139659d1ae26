/*
 * Builds a pooled gun barrel from a body model and a muzzle model, sized to its weapon class and
 * mirrored on the left side. It also drives the muzzle's recoil tween, muzzle flash, light and
 * charge effect. Create wires the barrel to a weapon, while CreateDummy only builds the models, so
 * members that read the weapon (FirePos, Recoil, DoMuzzleFX) need a barrel made by Create. Despawn
 * releases the effects and models before returning the barrel to its pool.
 */
using UnityEngine;

public class Barrel : MonoBehaviour
{
	private static PoolHelper.Types pool = PoolHelper.Types.Barrel;
	private Model body;
	private Model muzzle;
	private Weapon weapon;
	private FXMuzzleFlash muzzleFlash;
	private LightFX muzzleLight;
	private FXCharge chargeFx;
	/// <summary>
	/// Shared scratch bounds reused by GetBarrelScale so it does not allocate; both are reset at
	/// the start of every call.
	/// </summary>
	private static Bounds[] boundsBuffers = new Bounds[2] { new Bounds(), new Bounds() };

	/// <summary>
	/// World position of the muzzle tip at rest: restPos pushed forward by the muzzle's full local
	/// depth (twice its z extent), so recoil does not move it.
	/// </summary>
	public Vector3 FirePos { get { return transform.TransformPoint(weapon.WeaponData.barrelData.restPos + (Vector3.forward * (muzzle.LocalBounds.extents.z * 2))); } }
	private Vector3 RecoilPos { get { return weapon.WeaponData.barrelData.restPos - Vector3.forward * RecoilDist; } }
	/// <summary>
	/// Recoil pulls back by 1.5 body half-depths; a body with z extent 0.2 recoils 0.3 units.
	/// </summary>
	private float RecoilDist { get { return body.LocalBounds.extents.z * 1.5f; } }
	public Transform Muzzle { get { return muzzle.transform; } }

	public static Barrel Create(Vector3 pos, Quaternion rot, Transform parent, Weapon weapon, float size)
	{
		var barrel = PoolHelper.Get(pool).Spawn(Singleton<SharedAssets>.Instance.fx.barrel.transform, pos, rot).GetComponent<Barrel>();
		barrel.Init(weapon, size, parent);
		return barrel;
	}

	public static Barrel CreateDummy(Vector3 pos, Quaternion rot, Transform parent, WeaponData weaponData)
	{
		var barrel = PoolHelper.Get(pool).Spawn(Singleton<SharedAssets>.Instance.fx.barrel.transform, pos, rot).GetComponent<Barrel>();
		barrel.InitModel(weaponData.barrelData);
		return barrel;
	}

	public void Despawn()
	{
		ClearMuzzleFX();
		ClearChargeFX();
		transform.parent = null;
		body.Despawn();
		muzzle.Despawn();
		PoolHelper.Get(pool).Despawn(transform);
	}

	private void Init(Weapon weapon, float size, Transform parent)
	{
		// Must be set before GetBarrelScale runs, because that method reads the weapon's class.
		this.weapon = weapon;
		var bd = weapon.WeaponData.barrelData;
		transform.localScale = Vector3.one * GetBarrelScale(bd) * size;
		transform.parent = parent;
		// A barrel left of the parent's centre gets its x scale negated, so it mirrors the
		// right-hand one.
		if (transform.localPosition.x < 0)
		{
			transform.localScale = Vector3.Scale(new Vector3(-1, 1, 1), transform.localScale);
		}
		InitModel(bd);
		if (weapon.WeaponData.weaponFlags.charged)
		{
			chargeFx = FXCharge.Create(weapon, FirePos, transform);
		}
	}

	private void InitModel(BarrelData bd)
	{
		body = Model.Create(bd.bodyMesh, transform.position, transform.rotation, transform, gameObject.layer);
		// Unit local scale makes both models take on the barrel's size and mirroring.
		body.transform.localScale = Vector3.one;
		muzzle = Model.Create(bd.muzzleMesh, transform.position, transform.rotation, transform, gameObject.layer);
		muzzle.transform.localScale = Vector3.one;
		muzzle.transform.localPosition = bd.restPos;
	}

	private float GetBarrelScale(BarrelData bd)
	{
		boundsBuffers[0].extents = Vector3.zero;
		boundsBuffers[0].center = Vector3.zero;
		boundsBuffers[1].extents = Vector3.zero;
		boundsBuffers[1].center = Vector3.zero;

		var bodyMesh = bd.bodyMesh.mesh;
		var muzzleMesh = bd.muzzleMesh.mesh;

		// A missing mesh leaves its box as a zero box at the origin; if both meshes are missing
		// the extents stay zero and the scale falls back to 1.
		if (bodyMesh) { boundsBuffers[0] = bodyMesh.bounds; }

		if (muzzleMesh)
		{
			boundsBuffers[1] = muzzleMesh.bounds;
			// Shifts the muzzle bounds to where InitModel places the muzzle.
			boundsBuffers[1].center += bd.restPos;
		}

		boundsBuffers[0].Encapsulate(boundsBuffers[1]);

		if (boundsBuffers[0].extents != Vector3.zero)
		{
			return WeaponData.GetWeaponScale(boundsBuffers[0], weapon.WeaponData.weaponClass);
		}
		else
		{
			return 1;
		}
	}

	public void Recoil(float firerate)
	{
		LeanTween.cancel(muzzle.gameObject);
		// Faster weapons recoil faster: firerate 2 moves back in 0.125 s and returns in 0.25 s
		// through OnRecoilCompleted.
		LTDescr lt = LeanTween.moveLocal(muzzle.gameObject, RecoilPos, 0.25f / firerate);
		lt.setEaseOutCubic();
		lt.setOnComplete(OnRecoilCompleted, firerate);
	}

	public void DoMuzzleFX(WeaponClass weaponClass, TechTypes techType, Color color, bool useLight = true)
	{
		ClearMuzzleFX();

		if (useLight)
		{
			// Primary barrels get a dimmer light (0.175) with attenuation 5; other classes get
			// 0.25 with attenuation 8.
			int att = weaponClass == WeaponClass.Primary ? 5 : 8;
			float intensity = weaponClass == WeaponClass.Primary ? 0.175f : 0.25f;
			muzzleLight = LightFX.Create(FirePos, new LightFX.Params(intensity, 6, att), color, false, muzzle.transform);
		}

		// Secondary weapons always use the munition flash, and primaries pick a flash by tech
		// type. A tech type with no case leaves muzzleFlash null, which the check below skips.
		if (weaponClass == WeaponClass.Secondary)
		{
			muzzleFlash = FXMuzzleFlash.CreateMunition(FirePos, muzzle.transform.rotation, muzzle.transform, color);
		}
		else
		{
			switch (techType)
			{
				case TechTypes.Energy:
					muzzleFlash = FXMuzzleFlash.CreateEnergy(FirePos, muzzle.transform.rotation, muzzle.transform, color);
					break;

				case TechTypes.Kinetic:
					muzzleFlash = FXMuzzleFlash.CreateKinetic(FirePos, muzzle.transform.rotation, muzzle.transform, color);
					break;

				case TechTypes.Exotic:
					muzzleFlash = FXMuzzleFlash.CreateExotic(FirePos, muzzle.transform.rotation, muzzle.transform, color);
					break;

				case TechTypes.Munition:
					muzzleFlash = FXMuzzleFlash.CreateMunition(FirePos, muzzle.transform.rotation, muzzle.transform, color);
					break;

				case TechTypes.Explosive:
					muzzleFlash = FXMuzzleFlash.CreateMunition(FirePos, muzzle.transform.rotation, muzzle.transform, color);
					break;

				case TechTypes.Antimatter:
					muzzleFlash = FXMuzzleFlash.CreateExotic(FirePos, muzzle.transform.rotation, muzzle.transform, color);
					break;

				case TechTypes.Biotech:
					muzzleFlash = FXMuzzleFlash.CreateBiotech(FirePos, muzzle.transform.rotation, muzzle.transform, color);
					break;
			}
		}

		if (muzzleFlash)
		{
			muzzleFlash.Play();
		}
	}

	private void ClearMuzzleFX()
	{
		if (muzzleLight)
		{
			muzzleLight.Despawn();
			muzzleLight = null;
		}

		if (muzzleFlash)
		{
			muzzleFlash.Despawn();
			muzzleFlash = null;
		}
	}

	private void ClearChargeFX()
	{
		if (chargeFx)
		{
			chargeFx.Despawn();
			chargeFx = null;
		}
	}

	private void OnRecoilCompleted(object firerate)
	{
		LeanTween.cancel(gameObject);
		// firerate arrives boxed from setOnComplete and is unboxed to set the return time.
		LTDescr lt = LeanTween.moveLocal(muzzle.gameObject, weapon.WeaponData.barrelData.restPos, 0.5f / (float) firerate);
		lt.setEaseOutCubic();
    }
}
