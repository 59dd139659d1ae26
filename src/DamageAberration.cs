/*
 * Each hit adds to a decaying timer, capped at maxDuration, that tints the main camera's vignette
 * from white toward red and desaturates it while the timer stays above zero.
 */
using UnityEngine;
using UnityStandardAssets.CinematicEffects;

public class DamageAberration : MonoBehaviour 
{
	public float decay = 2f;
	public float maxDuration = 1f;

	private LensAberrations lensFx;

	private float duration;

	private void Start()
	{
		lensFx = Camera.main.gameObject.GetComponent<LensAberrations>();
	}

	private void LateUpdate()
	{
		// At a decay of 2, a full one-second timer fades out in half a second.
		duration = Mathf.MoveTowards(duration, 0, decay * Time.deltaTime);

		lensFx.vignette.enabled = duration > 0;
		lensFx.vignette.color = Color.Lerp(Color.white, Color.red, duration);
		lensFx.vignette.desaturate = Mathf.Min(1f, duration);
	}

	public void Add(float intensity)
	{
		duration = Mathf.Min(duration + intensity, maxDuration);
	}
}
