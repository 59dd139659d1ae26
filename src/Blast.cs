/*
 * A pooled, expanding blast effect. Create spawns one from the Blast pool, places it with a random
 * yaw and calls Init. Init tweens the blast's scale from startSize to endSize over the lifetime,
 * fades its tint, scrolls its texture, triggers a flash and plays two particle systems. Awake
 * builds eight slightly larger shell copies that all share one material, so every tint and scroll
 * change is written to both the main and the shell material. When the value tween completes, the
 * blast is unparented and returned to the pool.
 */
using UnityEngine;

public class Blast : MonoBehaviour
{
	public const PoolHelper.Types pool = PoolHelper.Types.Blast;
	private Material material;
	private Material shellMaterial;
	
	[SerializeField] private ParticleSystem glow;
	[SerializeField] private ParticleSystem planar;
	
	private const int shellCount = 8;
	private const float shellSpacing = 0.1f;
	private const float shellIntensity = 0.75f;
	
	private float duration;
	private MeshRenderer[] shells = new MeshRenderer[shellCount];
	private float startSize;
	private float endSize;
	
	
	private void Awake()
	{
		material = GetComponent<MeshRenderer>().material;
		// The shells share one copy of the main material, so their tint can be set at
		// shellIntensity apart from the main mesh.
		shellMaterial = new Material(material);
		gameObject.layer = LayerHelper.fx;
		
		for (int i = 0; i < shellCount; i++)
		{
			MeshRenderer shell = new GameObject("Shell").AddComponent<MeshRenderer>();
			shell.transform.SetParent(transform, false);
			shell.sharedMaterial = shellMaterial;
			
			MeshFilter filter = shell.gameObject.AddComponent<MeshFilter>();
			filter.sharedMesh = GetComponent<MeshFilter>().sharedMesh;
			
			// Shell scale grows from 1.0 up to 1.0875 (i = 7: 1 + 7/8 * 0.1), stacking thin layers
			// just outside the main mesh.
			float scale = 1f + (float)i / (float)shellCount * shellSpacing;
			shell.transform.localScale = Vector3.one * scale;
		}
	}
	
	public static void Create(Vector3 pos, float startSize, float endSize, float lifetime, Color color, float planarAlpha = 1f)
	{
		Create(pos, null, startSize, endSize, lifetime, color, planarAlpha);
	}
	
	public static void Create(Vector3 pos, Transform parent, float startSize, float endSize, float lifetime, Color color, float planarAlpha = 1f)
	{
		Blast blast = PoolHelper.Get(PoolHelper.Types.Blast).Spawn(Singleton<SharedAssets>.Instance.fx.blast.transform).GetComponent<Blast>();
		// Parent is set before position, and position is in world space, so pos lands in the same
		// place with or without a parent.
		blast.transform.parent = parent;
		blast.transform.position = pos;
		blast.transform.rotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
		blast.Init(startSize, endSize, lifetime, color, planarAlpha);
	}
	
	private void Init(float startSize, float endSize, float lifetime, Color color, float planarAlpha)
	{
		duration = lifetime;
		
		this.startSize = startSize;
		this.endSize = endSize;
		
		material.SetColor(ShaderHelper.TintColorID, color);
		shellMaterial.SetColor(ShaderHelper.TintColorID, color * shellIntensity);
		
		// Sizes are doubled into scale. For example, endSize 3 tweens the scale to 6.
		Vector3 startScale = Vector3.one * 2f * startSize;
		Vector3 endScale = Vector3.one * 2f * endSize;
		transform.localScale = startScale;
		
		// Applies the starting alpha and scroll before the first tween update.
		OnColorValue(0f);
		LeanTween.scale(gameObject, endScale, lifetime);
		
		// A 0-to-1 tween over the same lifetime drives the fade and scroll, then despawns the
		// blast on completion.
		LTDescr val = LeanTween.value(0f, 1f, lifetime);
		val.setOnUpdate(this.OnColorValue);
		val.setOnComplete(this.OnComplete);
		
		FXFlash.Create(transform.position, Vector3.up, null, endSize * 2f, color);
		
		var main = glow.main;
		main.startColor = color.SetAlpha(0.075f);
		main.startLifetime = lifetime;
		glow.Play();
		
		main = planar.main;
		main.startColor = color.SetAlpha(planarAlpha * 0.5f);
		main.startLifetime = lifetime;
		planar.Play();
	}
	
	private void OnColorValue(float val)
	{
		Color color = material.GetColor(ShaderHelper.TintColorID);
		// Alpha falls linearly from 0.125 to a floor of 0.005. For example, val 0.5 gives 0.0625.
		float alpha = Mathf.Max(0.005f, (1f - val) * 0.125f);
		
		material.SetColor(ShaderHelper.TintColorID, color.SetAlpha(alpha));
		shellMaterial.SetColor(ShaderHelper.TintColorID, color.SetAlpha(alpha * shellIntensity));
		
		Vector2 scroll = material.GetTextureOffset(ShaderHelper.MainTexID);
		// The scroll step per frame follows the growth rate. For example, sizes 1 to 3 over 2
		// seconds scroll 0.25 units per second.
		float offset = (endSize - startSize) * 0.25f / duration * Time.deltaTime;
		scroll += Vector2.up * offset;
		material.SetTextureOffset(ShaderHelper.MainTexID, scroll);
		shellMaterial.SetTextureOffset(ShaderHelper.MainTexID, scroll);
	}
	
	private void OnComplete()
	{
		// Unparents first so the pooled blast does not stay under the transform it was attached
		// to.
		transform.parent = null;
		PoolHelper.Get(pool).Despawn(transform);
		glow.Clear();
	}
	
	private void OnDetach()
	{
		transform.parent = null;
	}
}
