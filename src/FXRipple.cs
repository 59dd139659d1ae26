/*
 * Pooled ripple mesh spawned with a random rotation. Init grows it from zero to size over the
 * lifetime with a LeanTween scale tween. Each tween update lowers the _Mult shader value, and the
 * object returns to the pool when the tween completes. Meanwhile Update spins the ripple at 360
 * degrees per second around its local y axis.
 */
using UnityEngine;

public class FXRipple : MonoBehaviour
{
	private Material material;

	private const float rotationRate = 360f;

	private float intensity;

	private void Awake()
	{
		material = base.GetComponent<MeshRenderer>().material;
	}
	public static void Create(Vector3 pos, float size, float intensity, float lifetime, Color color1, Color color2)
	{
		FXRipple ripple = PoolHelper.Get(PoolHelper.Types.FX).Spawn(PooledAssets.Ripple, pos, UnityEngine.Random.rotation).GetComponent<FXRipple>();
		ripple.Init(size, intensity, lifetime, color1, color2);
	}
	private void Init(float size, float intensity, float lifetime, Color color1, Color color2)
	{
		this.intensity = intensity;
		// Cancels any tween left on this pooled object from a previous use before starting a new
		// one.
		LeanTween.cancel(base.gameObject);
		material.SetColor("_TintColorA", color1);
		material.SetColor("_TintColorB", color2);
		material.SetFloat("_Mult", intensity);
		base.transform.localScale = Vector3.zero;
		LTDescr tween = LeanTween.scale(base.gameObject, Vector3.one * size, lifetime);
		tween.setOnUpdate(OnUpdate);
		tween.setOnComplete(Despawn);
	}
	private void Update()
	{
		base.transform.Rotate(0f, rotationRate * Time.deltaTime, 0f);
	}
	private void OnUpdate(float val)
	{
		// Example: intensity 2 and val 0.25 give 1.5; val 0 keeps full intensity and val 1 reaches
		// zero.
		material.SetFloat("_Mult", (1f - val) * intensity);
	}
	private void Despawn()
	{
		PoolHelper.Get(PoolHelper.Types.FX).Despawn(base.transform);
	}
}
