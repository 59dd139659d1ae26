/*
 * Keeps a light level with the ground under its parent: each LateUpdate it maps its horizontal
 * local offset to world space, forces the height to zero, and follows only the root's yaw.
 */
using UnityEngine;

public class PlayerSpotlight : MonoBehaviour
{
	Vector3		offset;

	Light		light;

	void Awake ()
	{
		offset = new Vector3(transform.localPosition.x, 0f, transform.localPosition.z);

		light = GetComponent<Light>();
	}

	void LateUpdate ()
	{
		Vector3 newPos = transform.parent.TransformPoint(offset);
		transform.position = new Vector3(newPos.x, 0f, newPos.z);

		Vector3 angles = transform.root.eulerAngles;
		transform.rotation = Quaternion.Euler(0f, angles.y, 0f);
	}
}
