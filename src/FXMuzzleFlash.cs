/*
 * Pooled muzzle-flash effect made of a child particle flare plus a mesh on the object itself that
 * pops to size and shrinks away. A static Create method spawns an instance and records its spawned
 * local scale. It then loads one of five serialized MuzzleFlash settings into the flare and mesh,
 * and tints both. The caller then calls Play for each shot, Clear to stop early, and Despawn to
 * hand the object back to the pool. Awake builds the flare, renderer and filter only once per
 * pooled object, so later reuse only swaps settings.
 */
using System;
using UnityEngine;

public class FXMuzzleFlash : MonoBehaviour
{
	private const PoolHelper.Types pool = PoolHelper.Types.MuzzleFlash;

	[SerializeField]
	private Mesh muzzleMesh;

	[SerializeField]
	private MuzzleFlash energy;

	[SerializeField]
	private MuzzleFlash kinetic;

	[SerializeField]
	private MuzzleFlash munition;

	[SerializeField]
	private MuzzleFlash exotic;

	[SerializeField]
	private MuzzleFlash biotech;

	/// <summary>
	/// Child particle wrapper created in Awake; it uses local scaling and simulation so its
	/// particles follow and scale with the muzzle transform.
	/// </summary>
	private FXParticles flare;

	private MeshRenderer muzzleRenderer;

	/// <summary>
	/// Settings chosen by the last Load; Play reads size and lifetime from it, so Play needs one of
	/// the Create methods to have run first.
	/// </summary>
	private MuzzleFlash muzzleFlash;

	/// <summary>
	/// Local scale of the object right after spawning, read in Create and applied to the mesh size
	/// in Play.
	/// </summary>
	private Vector3 muzzleScale;

	private void Awake()
	{
		flare = FXParticles.Create(base.transform.position, base.transform.rotation, base.transform);
		flare.ScalingMode = ParticleSystemScalingMode.Local;
		flare.SimulationSpace = ParticleSystemSimulationSpace.Local;
		ParticleSystem.MainModule main = flare.System.main;
		// Random start angle from 0 to 360 so successive flare particles do not look identical.
		main.startRotation = new ParticleSystem.MinMaxCurve(0, 360);
		muzzleRenderer = base.gameObject.AddComponent<MeshRenderer>();
		MeshFilter filter = base.gameObject.AddComponent<MeshFilter>();
		filter.mesh = muzzleMesh;
	}
	/// <summary>
	/// Shared spawn step for the five public factories, which differ only in which serialized
	/// settings they pass to Load.
	/// </summary>
	private static FXMuzzleFlash Create(Vector3 pos, Quaternion rot, Transform parent)
	{
		FXMuzzleFlash flash = PoolHelper.Get(PoolHelper.Types.MuzzleFlash).Spawn(PooledAssets.MuzzleFlash, pos, rot, parent).GetComponent<FXMuzzleFlash>();
		flash.muzzleScale = flash.transform.localScale;
		return flash;
	}
	public static FXMuzzleFlash CreateEnergy(Vector3 pos, Quaternion rot, Transform parent, Color color)
	{
		FXMuzzleFlash flash = FXMuzzleFlash.Create(pos, rot, parent);
		flash.Load(flash.energy);
		flash.SetColor(color);
		return flash;
	}
	public static FXMuzzleFlash CreateKinetic(Vector3 pos, Quaternion rot, Transform parent, Color color)
	{
		FXMuzzleFlash flash = FXMuzzleFlash.Create(pos, rot, parent);
		flash.Load(flash.kinetic);
		flash.SetColor(color);
		return flash;
	}
	public static FXMuzzleFlash CreateMunition(Vector3 pos, Quaternion rot, Transform parent, Color color)
	{
		FXMuzzleFlash flash = FXMuzzleFlash.Create(pos, rot, parent);
		flash.Load(flash.munition);
		flash.SetColor(color);
		return flash;
	}
	public static FXMuzzleFlash CreateExotic(Vector3 pos, Quaternion rot, Transform parent, Color color)
	{
		FXMuzzleFlash flash = FXMuzzleFlash.Create(pos, rot, parent);
		flash.Load(flash.exotic);
		flash.SetColor(color);
		return flash;
	}
	public static FXMuzzleFlash CreateBiotech(Vector3 pos, Quaternion rot, Transform parent, Color color)
	{
		FXMuzzleFlash flash = FXMuzzleFlash.Create(pos, rot, parent);
		flash.Load(flash.biotech);
		flash.SetColor(color);
		return flash;
	}
	/// <summary>
	/// Applies one settings set to both parts; zeroing the mesh scale hides the muzzle mesh until
	/// Play enlarges it.
	/// </summary>
	private void Load(MuzzleFlash mf)
	{
		muzzleFlash = mf;
		flare.Renderer.material = mf.flareMaterial;
		flare.Lifetime = mf.lifetime;
		flare.Size = mf.size;
		flare.SizeDecay = mf.decay;
		muzzleRenderer.sharedMaterial = mf.muzzleMaterial;
		muzzleRenderer.transform.localScale = Vector3.zero;
	}
	/// <summary>
	/// The flare gets the full color while the mesh is tinted through a property block at alpha
	/// 0.5, leaving the shared material from Load unchanged for other flashes. The block is read
	/// first so values already set on it are kept.
	/// </summary>
	private void SetColor(Color color)
	{
		flare.Color = color;
		MaterialPropertyBlock block = new MaterialPropertyBlock();
		muzzleRenderer.GetPropertyBlock(block);
		block.SetColor(ShaderHelper.TintColorID, color.SetAlpha(0.5f));
		muzzleRenderer.SetPropertyBlock(block);
	}
	public void Play()
	{
		// Reset clears, rewinds and restarts the flare so a rapid second Play does not stack on
		// the previous particle.
		flare.Reset();
		flare.System.Emit(1);
		muzzleRenderer.transform.localRotation = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 360f));
		// Example: size 2 with muzzleScale (1,1,1) gives (0.6,0.6,1) × 2 × 0.55 = (0.66, 0.66,
		// 1.1).
		Vector3 vector = new Vector3(0.6f, 0.6f, 1f) * muzzleFlash.size * 0.55f;
		vector = Vector3.Scale(vector, muzzleScale);
		muzzleRenderer.transform.localScale = vector;
		// Shrinks the mesh to zero over the same lifetime as the flare, fast at first (ease-out
		// cubic).
		LeanTween.scale(muzzleRenderer.gameObject, Vector3.zero, muzzleFlash.lifetime).setEaseOutCubic();
	}
	public void Clear()
	{
		flare.System.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
		// Cancelling the tween stops it from overwriting the zero scale set on the next line.
		LeanTween.cancel(muzzleRenderer.gameObject);
		muzzleRenderer.transform.localScale = Vector3.zero;
	}
	public void Despawn()
	{
		Clear();
		// Detaching and restoring unit scale before pooling means the next Create reads a clean
		// localScale into muzzleScale.
		base.transform.parent = null;
		base.transform.localScale = Vector3.one;
		PoolHelper.Get(PoolHelper.Types.MuzzleFlash).Despawn(base.transform);
	}
}
