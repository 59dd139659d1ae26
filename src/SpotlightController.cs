/*
 * Turns a light toward a target each frame, shifted in X and Z by Perlin noise up to offsetMax.
 */
using UnityEngine;

public class SpotlightController : MonoBehaviour
{
	public float freq = 0.6f;
	public float angleMax;
	public float offsetMax;
	[HideInInspector]
	public Transform target;

	Vector3 baseAngles;
	float offset;

	void Awake()
	{
		// A random sample offset per instance keeps lights from moving in step.
		offset = Random.Range(0f, 1000f);
		baseAngles = transform.localEulerAngles;
	}

	void Update()
	{
		if (!target) return;

		Vector3 posOffset = target.position;

		// Noise in the 0 to 1 range is remapped to −1 to 1 before scaling.
		float offsetX = (Mathf.PerlinNoise(Time.time * freq, offset) * 2 - 1) * offsetMax;
		float offsetY = (Mathf.PerlinNoise(offset, Time.time * freq) * 2 - 1) * offsetMax;
		posOffset += new Vector3(offsetX, 0f, offsetY);

		transform.rotation = Quaternion.LookRotation(posOffset - transform.position);
	}
}
