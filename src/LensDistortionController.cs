/*
 * Each LateUpdate, moves the lens-distortion centre toward the average player position on screen,
 * at most 2 units per second, and skips the update when no player is alive. Viewport coordinates
 * are shifted by 0.5 so the screen centre maps to zero. For example, a player at viewport x 0.8
 * gives a target of 0.3; at 60 frames per second, the centre moves about 0.033 toward it each
 * frame.
 */
using UnityEngine;
using UnityStandardAssets.CinematicEffects;

public class LensDistortionController : MonoBehaviour
{
    LensAberrations lensAberrations;

    float adjustRate = 2f;

    void Start () {
        lensAberrations = GetComponent<LensAberrations>();
    }
	
	void LateUpdate () {
        if (Singleton<Composer>.Instance.AlivePlayerCount == 0) { return; }
        Vector3 view = Camera.main.WorldToViewportPoint(Composer.AveragePlayerPosition);
        float diff = adjustRate * Time.deltaTime;
        float x = Mathf.MoveTowards(lensAberrations.distortion.centerX, view.x - 0.5f, diff);
        float y = Mathf.MoveTowards(lensAberrations.distortion.centerY, view.y - 0.5f, diff);
        lensAberrations.distortion.centerX = x;
        lensAberrations.distortion.centerY = y;
	}
}
