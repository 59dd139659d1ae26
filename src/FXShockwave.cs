using System;
using UnityEngine;

/// <summary>
/// Flat horizontal ring that grows to its size while fading, with a glow particle that lasts as
/// long.
/// </summary>
public class FXShockwave : MonoBehaviour
{
	public const PoolHelper.Types pool = PoolHelper.Types.Ring;

	private MeshRenderer renderer;

	private MeshFilter filter;

	private float lifetime;

	private float size;

	private Color color;

	[SerializeField]
	private Material material;

	[SerializeField]
	private Mesh mesh;

	[SerializeField]
	private ParticleSystem glow;

	private void Awake()
	{
		renderer = ((Component)this).gameObject.AddComponent<MeshRenderer>();
		((Renderer)renderer).material = material;
		filter = ((Component)this).gameObject.AddComponent<MeshFilter>();
		filter.sharedMesh = mesh;
	}
	public static void Create(Vector3 pos, float size, float lifetime, Color color)
	{
		FXShockwave.Create(pos, null, size, lifetime, color);
	}
	public static void Create(Vector3 pos, Transform parent, float size, float lifetime, Color color)
	{
		FXShockwave component = ((Component)PoolHelper.Get(PoolHelper.Types.Ring).Spawn(PooledAssets.Shockwave, pos, Quaternion.identity, parent)).GetComponent<FXShockwave>();
		component.Init(size, lifetime, color);
	}
	private void Init(float size, float lifetime, Color color)
	{
		this.color = color;
		this.size = size;
		this.lifetime = lifetime;
		((Renderer)renderer).material.SetColor(ShaderHelper.TintColorID, color);
		((Component)this).transform.rotation = Quaternion.LookRotation(Vector3.up);
		((Component)this).transform.localScale = Vector3.one * size / 100f;
		LTDescr lTDescr = LeanTween.scale(((Component)this).gameObject, Vector3.one * size, lifetime);
		lTDescr.setOnUpdate((Action<float>)OnAlphaUpdate);
		lTDescr.setOnComplete((Action)Despawn);
		ParticleSystem.MainModule main = glow.main;
		main.startLifetime = (ParticleSystem.MinMaxCurve)lifetime;
		main.startSize = (ParticleSystem.MinMaxCurve)2f;
		main.startColor = (ParticleSystem.MinMaxGradient)color.SetAlpha(0.15f);
		glow.Emit(1);
	}
	private void OnAlphaUpdate(float val)
	{
		// Fades from the colour's own alpha down to zero.
		float num = (1f - val) * color.a;
		((Renderer)renderer).material.SetColor(ShaderHelper.TintColorID, color.SetAlpha(num));
	}
	private void OnDetach()
	{
		((Component)this).transform.parent = null;
	}
	private void Despawn()
	{
		((Component)this).transform.parent = null;
		// Stops the tween so a later spawn is not driven by it; only the scale tween is cancelled.
		LeanTween.cancel(((Component)this).gameObject);
		PoolHelper.Get(PoolHelper.Types.Ring).Despawn(base.transform);
		glow.Clear();
	}
}
