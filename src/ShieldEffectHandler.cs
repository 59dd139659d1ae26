/*
 * Animates one shield impact on its own material instance. PlayHitEffect sets the hit direction
 * and colour, shows the renderer and restarts localTime at zero. While localTime lies between 0
 * and the duration, Update eases impactProgress with EaseOutCubic and marks the effect active.
 * Once outside that span, it either hides the renderer or, with passive glow, drifts colour,
 * progress and hit direction toward their idle values.
 */
using UnityEngine;

public class ShieldEffectHandler : MonoBehaviour
{
	public bool			usePassiveGlow;
	public Color		passiveGlowColor;
	public bool			isEffectActive;

	float				effectDuration = 1f;
	/// <summary>
	/// Starting at -1 keeps the effect inactive until the first hit.
	/// </summary>
	float				localTime = -1f;

	Material			shieldMaterial;

	Color				impactColor;
	float				impactProgress;

	void Start()
	{
		shieldMaterial = GetComponent<MeshRenderer>().material;
	}

	void Update()
	{
		if (localTime > effectDuration || localTime < 0f)
		{
			isEffectActive = false;

			if (usePassiveGlow)
			{
				impactColor = Color.Lerp(impactColor, passiveGlowColor, (8f / effectDuration) * Time.deltaTime);
				impactProgress = Mathf.Lerp(impactProgress, 1f, (8f / effectDuration) * Time.deltaTime);

				Vector4 direction = shieldMaterial.GetVector("_Hit");
				direction = Vector3.Lerp(direction, transform.forward, (8f / effectDuration) * Time.deltaTime);
				shieldMaterial.SetVector("_Hit", direction);
			}
			else
			{
				GetComponent<MeshRenderer>().enabled = false;
				return;
			}
		}
		else
		{
			isEffectActive = true;

			float max = usePassiveGlow ? -0.5f : -2f;
			impactProgress = MathHelper.EaseOutCubic(localTime, 1f, max, effectDuration);
		}

		shieldMaterial.SetFloat("_Position", impactProgress);
		shieldMaterial.SetColor("_ImpactColour", impactColor);

		localTime += Time.deltaTime;
	}

	public void PlayHitEffect(Vector3 hitDir, float thickness, float duration, Color color)
	{
		effectDuration = duration;
		impactColor = color;

		shieldMaterial.SetVector("_Hit", hitDir);
		GetComponent<MeshRenderer>().enabled = true;

		localTime = 0f;
	}

	public float ImpactProgress
	{
		get
		{
			// Maps the stored -1..1 progress to 0..1 and back. A stored -1 reads as 0, and setting
			// 0.5 stores 0.
			return (1f + impactProgress) / 2f;
		}
		set
		{
			impactProgress = (2f * value) - 1f;
		}
	}
	public Color ImpactColor
	{
		get { return impactColor; }
	}

	public float LocalTime
	{
		get { return localTime; }
	}
}
