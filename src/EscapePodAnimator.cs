/*
 * Plays an escape-pod launch. Spawn takes an animator from the FX pool at the given position, and
 * Animate starts every child particle system, a climb, a spin and a launch sound, then schedules
 * the return to the pool.
 */
using DarkTonic.MasterAudio;
using System.Collections;
using UnityEngine;

public class EscapePodAnimator : MonoBehaviour {
	ParticleSystem[] particles;
	const float duration = 6f;
	const float launchHeight = 32;

	public static void Spawn (Vector3 pos)
	{
		EscapePodAnimator animator = PoolHelper.Get (PoolHelper.Types.FX).Spawn (Singleton<SharedAssets>.Instance.fx.escapePodAnimator.transform, pos, Quaternion.identity).GetComponent<EscapePodAnimator> ();
		animator.Animate ();
	}

	void Awake ()
	{
		particles = gameObject.GetComponentsInChildren<ParticleSystem> ();
	}

	void Animate ()
	{
		foreach (var p in particles) {
			p.Play ();
		}

		// moveY targets a world height of 32, not an offset from the spawn point, easing out over
		// 6 s while the pod turns 500 degrees about its local up axis.
		LTDescr tween = LeanTween.moveY (gameObject, launchHeight, duration).setEase (LeanTweenType.easeOutCubic);
		LeanTween.rotateAroundLocal (gameObject, Vector3.up, 500, duration).setEase (LeanTweenType.easeInOutCubic);
		MasterAudio.PlaySound3DAtTransformAndForget ("Escape Pod Launch", transform);

		StartCoroutine (Despawn ());
	}

	IEnumerator Despawn ()
	{
		// The wait is 11 s, which is 5 s past the end of the tweens.
		yield return new WaitForSeconds (5 + duration);
		PoolHelper.Get (PoolHelper.Types.FX).Despawn (transform);
	}
}
