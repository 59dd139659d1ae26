/*
 * Drives a blur image effect's spread from one intensity value, set at once or eased toward a
 * target, and turns the effect off whenever intensity is zero.
 */
using UnityEngine;

public class BlurController : Singleton<BlurController> 
{
	private UnityStandardAssets.ImageEffects.Blur blur;

	private float intensity;
	private float target;
	private float speed;

	void Awake()
	{
		blur = GetComponent<UnityStandardAssets.ImageEffects.Blur>();
		intensity = 0f;
		blur.blurSpread = 0f;
	}

	void LateUpdate()
	{
		if (speed > 0)
		{
			intensity = Mathf.MoveTowards(intensity, target, speed * Time.deltaTime);
		}

		blur.enabled = intensity > 0f;
		blur.blurSpread = intensity;
	}

	public void Set(float intensity)
	{
		// Speed is zeroed so LateUpdate keeps this instant value until the next Fade call.
		this.intensity = intensity;
		this.speed = 0f;
	}

	public void Fade(float target, float speed)
	{
		this.target = target;
		this.speed = speed;
	}
}
