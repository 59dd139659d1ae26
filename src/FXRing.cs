/*
 * Pooled ring mesh spawned facing along a normal. Init applies the Ring's texture, a tint, a
 * starting scale and its lifetime. LateUpdate counts the lifetime down and fades alpha by the
 * fourth power of the remaining fraction. It also grows the scale at the ring's expansion rate and
 * returns the object to the pool when the time runs out.
 */
using UnityEngine;

public class FXRing : MonoBehaviour
{
	public const PoolHelper.Types pool = PoolHelper.Types.Ring;

	[SerializeField]
	private Material material;

	[SerializeField]
	private Mesh mesh;

	private Ring ring;

	private Color color;

	/// <summary>
	/// Reading material on a MeshRenderer gives this renderer its own instance, so color changes
	/// here affect only this ring.
	/// </summary>
	private MeshRenderer renderer;

	private float lifetime;

	private void Awake()
	{
		renderer = gameObject.AddComponent<MeshRenderer>();
		renderer.material = material;
		MeshFilter filter = gameObject.AddComponent<MeshFilter>();
		filter.sharedMesh = mesh;
	}
	public static FXRing Create(Vector3 pos, Vector3 normal, Transform parent, Ring ring, float size, Color color)
	{
		// LookRotation points the object's forward axis along the normal.
		Quaternion rot = Quaternion.LookRotation(normal);
		FXRing fx = PoolHelper.Get(PoolHelper.Types.Ring).Spawn(PooledAssets.Ring, pos, rot, parent).GetComponent<FXRing>();
		fx.Init(ring, size, color);
		return fx;
	}
	private void Init(Ring ring, float size, Color color)
	{
		this.ring = ring;
		this.color = color;
		renderer.material.SetTexture(ShaderHelper.MainTexID, ring.texture);
		renderer.material.SetColor(ShaderHelper.TintColorID, color);
		transform.localScale = Vector3.one * size;
		lifetime = ring.lifetime;
	}
	private void LateUpdate()
	{
		if (lifetime > 0f)
		{
			lifetime -= Time.deltaTime;
			if (lifetime <= 0f)
			{
				Despawn();
				return;
			}
		}
		// Example: half the lifetime left gives alpha 0.5⁴ = 0.0625, so the ring fades mostly
		// early.
		float alpha = Mathf.Pow(lifetime / ring.lifetime, 4f);
		renderer.material.SetColor(ShaderHelper.TintColorID, color.SetAlpha(alpha));
		// Growth adds to the current scale each frame, so the final size depends on the lifetime
		// as well as on expansionRate.
		transform.localScale += Vector3.one * ring.expansionRate * Time.deltaTime;
	}
	public void Despawn()
	{
		PoolHelper.Get(PoolHelper.Types.Ring).Despawn(base.transform);
	}
	private void OnDespawned()
	{
		transform.parent = null;
	}
}
