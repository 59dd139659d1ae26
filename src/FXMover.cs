/*
 * Moves the object around the orbit axis in both edit mode and play mode, at orbitSpeed degrees
 * per second and orbitDist along its forward axis.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FXMover : MonoBehaviour
{
	public enum Modes
	{
		Orbit
	}

	[SerializeField] Vector3 orbit = default;
	[SerializeField] float orbitSpeed = default;
	[SerializeField] float orbitDist = default;
	
	void Update()
	{
		transform.localPosition = Quaternion.AngleAxis(orbitSpeed * Time.time, orbit) * (transform.forward * orbitDist);
	}
}
