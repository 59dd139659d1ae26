/*
 * Places a pooled projected decal on a surface with a random size and spin. It fades its dark base
 * layer over the second half of its lifetime and decays its glow each frame until the lifetime
 * runs out. Awake and OnDespawned both reset the projection properties, so each reuse starts from
 * default properties.
 */
using UnityEngine;
using LlockhamIndustries.Decals;

public class FXDecal : MonoBehaviour
{
	// Settings

	DecalData decalData;
	ProjectionRenderer projectionRenderer;

	// State

	float lifetime;
	float glowIntensity;
	Color color;

	// MonoBehaviour events
	public static void Create(Vector3 pos, Vector3 normal, DecalData decalData, Color color)
	{
		// The decal projects along its forward axis, so it is pointed against the surface normal,
		// into the surface.
		Quaternion rot = Quaternion.LookRotation(-normal);

		FXDecal fx = PoolHelper.Get(PoolHelper.Types.FX).Spawn(PooledAssets.Decal, pos, rot).GetComponent<FXDecal>();
		fx.Init(decalData, color);
	}

	void Awake ()
	{
		projectionRenderer = GetComponent<ProjectionRenderer>();
		projectionRenderer.ResetProperties(true);
	}

	void Init (DecalData decalData, Color color)
	{
		this.decalData = decalData;

		lifetime = decalData.lifetime;
		glowIntensity = decalData.glowIntensity;
		this.color = color;

		float size = decalData.size * RndHelper.Mod(0.25f);

		transform.localScale = new Vector3(size, size, 1f);
		transform.rotation *= Quaternion.Euler(0f, 0f, Random.Range(0, 360));

		projectionRenderer.MaskLayer1 = true;
		projectionRenderer.MaskMethod = MaskMethod.DrawOnEverythingExcept;

		projectionRenderer.SetColor(0, new Color(0f, 0f, 0f, 0.75f));
		projectionRenderer.SetColor(1, color);

		projectionRenderer.UpdateProperties();
	}

	void Update ()
	{
		if ((lifetime -= Time.deltaTime) <= 0f)
		{
			Despawn();
			return;
		}

		if (lifetime < decalData.lifetime * 0.5f)
		{
			// For example, with a lifetime of 10 and 3 seconds left, alpha is 3 * 2 / 10 = 0.6. At
			// the halfway point the formula gives 1, which the cap brings back to the starting
			// 0.75.
			float alpha = lifetime * 2f / decalData.lifetime;
			alpha = Mathf.Min(0.75f, alpha);

			projectionRenderer.SetColor(0, new Color(0f, 0f, 0f, alpha));
		}

		glowIntensity = Mathf.Max(0f, glowIntensity - decalData.glowDecayRate * Time.deltaTime);
		projectionRenderer.SetFloat(1, glowIntensity);

		projectionRenderer.UpdateProperties();
	}

	// Despawn

	public void Despawn ()
	{
		PoolHelper.Get(PoolHelper.Types.FX).Despawn(transform);
	}

	void OnDespawned ()
	{
		projectionRenderer.ResetProperties(true);
	}
}
