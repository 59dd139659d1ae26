/*
 * Each frame, places the object at the players' average position, raised by heightOffset.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class EnvironmentFX : MonoBehaviour {
	public float heightOffset;

	void Update ()
	{
		transform.position = Composer.AveragePlayerPosition + new Vector3 (0, heightOffset, 0);
	}
}
