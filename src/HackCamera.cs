/*
 * Turns its object off and on once at start, rerunning the enable callbacks.
 */
using UnityEngine;

public class HackCamera : MonoBehaviour {
	
	void Start () {
		gameObject.SetActive(false);
		gameObject.SetActive(true);
	}
}
