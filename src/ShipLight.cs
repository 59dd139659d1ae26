/*
 * Attaches a shared glow prefab to a ship. Awake picks the white, green or red light from
 * SharedAssets by the serialized colour, instantiates it as a child, and scales it from the size
 * table. It also caches the tint colour and scale. Init later replaces the tint with the colour
 * pack's secondary colour at 0.35 alpha.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShipLight : MonoBehaviour
{
	#region Internals
	enum Types
	{
		Static,
		Movement
	}
	enum Colors
	{
		White,
		Green,
		Red
	}
	enum Sizes
	{
		Standard,
		Large
	}
	#endregion
	#region External variables
	[SerializeField] Types type;

	[SerializeField] Colors color;
	[SerializeField] Sizes size;
	#endregion
	#region Internal variables
	/// <summary>
	/// Standard gives 0.2 and Large 0.4; Awake multiplies the chosen value into the child's scale.
	/// </summary>
	static Dictionary<Sizes, float> lightSizes = new Dictionary<Sizes, float>()
	{
		{ Sizes.Standard, 0.2f },
		{ Sizes.Large, 0.4f }
	};

	Color					c_lightColor;
	Vector3					c_scale;

	Material				material;
	int						materialTintID;
	GameObject				light;
	#endregion

	// Awake is called when the script instance is being loaded.
	void Awake()
	{
		GameObject light = null;
		switch (color)
		{
			case Colors.White: light = Singleton<SharedAssets>.Instance.fx.whiteLight; break;
			case Colors.Green: light = Singleton<SharedAssets>.Instance.fx.greenLight; break;
			case Colors.Red: light = Singleton<SharedAssets>.Instance.fx.redLight; break;
		}

		this.light = Instantiate(light, transform.position, Quaternion.identity, transform);

		// The uniform size vector is passed through the child's world-to-local matrix before it is
		// set as the local scale. That way the parent and prefab transforms are factored into the
		// result.
		this.light.transform.localScale = this.light.transform.worldToLocalMatrix * Vector3.one * lightSizes[size];
		c_scale = this.light.transform.localScale;

		materialTintID = Shader.PropertyToID("_TintColor");
		material = this.light.GetComponent<MeshRenderer>().material;
		c_lightColor = material.GetColor(materialTintID);
	}

	public void Init(ColorPak colorPak)
	{
		material.SetColor(materialTintID, colorPak.Secondary.Color.SetAlpha(0.35f));
	}

	void OnDrawGizmosSelected()
	{
		Gizmos.DrawWireSphere(transform.position, 0.1f);
	}
}
