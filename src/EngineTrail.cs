/*
 * Looks up the ColorTheme on the root of its hierarchy when it wakes and keeps it.
 */
using UnityEngine;

public class EngineTrail : MonoBehaviour {
	ColorTheme colorTheme;
	Trail trail;
	public float alpha = 1;

	void Awake ()
	{
		colorTheme = transform.root.GetComponent<ColorTheme> ();
	}

	void Start ()
	{
		
	}
}
