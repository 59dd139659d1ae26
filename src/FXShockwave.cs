/*
 * Pooled shockwave ring that faces world up and expands from a hundredth of size to size over its
 * lifetime. It fades its tint alpha with tween progress and emits one soft glow particle. It
 * returns to the pool when the scale tween completes. The parentless Create overload forwards to
 * the other with a null parent.
 */
using UnityEngine;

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
		renderer = gameObject.AddComponent<MeshRenderer>();
		renderer.material = material;
		filter = gameObject.AddComponent<MeshFilter>();
		filter.sharedMesh = mesh;
	}
	public static void Create(Vector3 pos, float size, float lifetime, Color color)
	{
		FXShockwave.Create(pos, null, size, lifetime, color);
	}
	public static void Create(Vector3 pos, Transform parent, float size, float lifetime, Color color)
	{
		FXShockwave shockwave = PoolHelper.Get(PoolHelper.Types.Ring).Spawn(PooledAssets.Shockwave, pos, Quaternion.identity, parent).GetComponent<FXShockwave>();
		shockwave.Init(size, lifetime, color);
	}
	private void Init(float size, float lifetime, Color color)
	{
		this.color = color;
		this.size = size;
		this.lifetime = lifetime;
		renderer.material.SetColor(ShaderHelper.TintColorID, color);
		// Turns forward to world up whatever rotation the object was spawned with.
		transform.rotation = Quaternion.LookRotation(Vector3.up);
		// Example: size 50 starts the ring at 0.5 before tweening to 50.
		transform.localScale = Vector3.one * size / 100f;
		LTDescr tween = LeanTween.scale(gameObject, Vector3.one * size, lifetime);
		tween.setOnUpdate(OnAlphaUpdate);
		tween.setOnComplete(Despawn);
		ParticleSystem.MainModule main = glow.main;
		main.startLifetime = lifetime;
		main.startSize = 2f;
		main.startColor = color.SetAlpha(0.15f);
		// The glow lasts as long as the shockwave, with a fixed size of 2 and alpha 0.15.
		glow.Emit(1);
	}
	private void OnAlphaUpdate(float val)
	{
		// Fades from the caller's own alpha: color.a 0.8 at val 0.5 gives 0.4.
		float alpha = (1f - val) * color.a;
		renderer.material.SetColor(ShaderHelper.TintColorID, color.SetAlpha(alpha));
	}
	private void OnDetach()
	{
		transform.parent = null;
	}
	private void Despawn()
	{
		transform.parent = null;
		// Cancelling the tween keeps it from scaling or recoloring the object once it has gone
		// back to the pool.
		LeanTween.cancel(gameObject);
		PoolHelper.Get(PoolHelper.Types.Ring).Despawn(base.transform);
		glow.Clear();
	}
}
