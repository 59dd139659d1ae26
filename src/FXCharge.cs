/*
 * Shows a weapon's charge-up: particles tinted with the weapon's color, a pulsing light and a
 * scale that follow weapon.Charge every frame. Create spawns it from the FX pool under a parent
 * and stores the weapon. LateUpdate reads that weapon every frame, so the weapon must stay valid
 * until Despawn.
 */
using UnityEngine;

public class FXCharge : MonoBehaviour {
	Weapon weapon;
	ParticleSystem[] particles;
	new Light light;
	AlloyAreaLight areaLight;

	const float lightRange = 6f;
	const float lightIntensity = 3f;
	const float lightFreq = 3f * 2f * Mathf.PI;

	void Awake ()
	{
		particles = gameObject.GetComponentsInChildren<ParticleSystem> ();
		light = gameObject.AddComponent<Light> ();
		light.range = lightRange;
		light.intensity = 0;
		areaLight = gameObject.AddComponent<AlloyAreaLight> ();
		areaLight.HasSpecularHighlight = false;
	}

	public static FXCharge Create (Weapon weapon, Vector3 pos, Transform parent)
	{
		FXCharge fx = PoolHelper.Get (PoolHelper.Types.FX).Spawn (PooledAssets.Charge, pos, Quaternion.identity, parent).GetComponent<FXCharge> ();
		fx.Init (weapon);
		return fx;
	}

	private void Init (Weapon weapon)
	{
		this.weapon = weapon;

		foreach (var p in particles) {
			var main = p.main;
			Color c = weapon.Color;
			// Only the weapon's RGB is used; each system keeps its own start alpha.
			c.a = main.startColor.color.a;
			main.startColor = c;
		}

		light.color = weapon.Color;
	}

	void LateUpdate ()
	{
		float charge = weapon.Charge;
		// lightFreq is 6π rad/s, which is 3 Hz, so the flare is 0.75 plus a 3 Hz sine and a 1 Hz
		// cosine, each divided by 8, and it stays between 0.5 and 1.
		float lightFlare = 0.75f + Mathf.Sin (Time.time * lightFreq) / 8f + Mathf.Cos (Time.time * lightFreq / 3) / 8f;

		// At a charge of 0.5 and a flare of 0.75, intensity is 3 × 0.75 × 0.5 = 1.125. Below 0.1
		// the light fades at 9 per second and the particles stop.
		if (charge >= 0.1f) {
			light.intensity = (lightIntensity * lightFlare) * charge;
			foreach (var p in particles) {
				if (!p.isPlaying) {
					p.Play ();
				}
			}
		} else {
			light.intensity = Mathf.MoveTowards (light.intensity, 0, 9 * Time.deltaTime);
			foreach (var p in particles) {
				if (p.isPlaying) {
					p.Stop ();
				}
			}
		}

		// Scale equals charge, so the effect shrinks to nothing at zero charge.
		transform.localScale = Vector3.one * charge;
	}

	public void Despawn ()
	{
		transform.parent = null;
		PoolHelper.Get (PoolHelper.Types.FX).Despawn (transform);
	}
}
