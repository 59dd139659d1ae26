/*
 * Places a beam object at an origin, aims it along a direction and stretches it. Width times
 * modifier times intensity scales X and Y, and distance scales Z. UpdateBeam reactivates the
 * object and Hide deactivates it.
 */
using System;
using UnityEngine;

public class BeamAnimator : MonoBehaviour
{
	[SerializeField] private float width;
	
	
	
	public void UpdateBeam(Vector3 origin, Vector3 dir, float dist, float intensity, float widthMod = 1f)
	{
		if (!gameObject.activeSelf)
			gameObject.SetActive(true);
		
		transform.position = origin;
		transform.rotation = Quaternion.LookRotation(dir);
		transform.localScale = new Vector3(width * widthMod * intensity, width * widthMod * intensity, dist);
	}
	
	public void Hide()
	{
		gameObject.SetActive(false);
	}
}

[Serializable]
public class BeamAnimatorParams
{
	public AnimationCurve curve;
	public float duration;
	public bool parentToSource;
}
