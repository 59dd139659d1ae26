/*
 * Plays a short hologram blip. ShiftIn activates the object and tweens its Y scale from 0 to 1
 * over 0.15 seconds, then chains into ShiftOut, which tweens back to 0 and deactivates it. The
 * full blip takes 0.3 seconds.
 */
using UnityEngine;

public class MenuHologram : MonoBehaviour
{
    Vector3 baseScale;
    float shiftDuration = 0.3f;

    void Awake()
    {
        // The original scale is captured once, so every tween scales Y relative to the authored
        // size.
        baseScale = transform.localScale;
    }

    public void ShiftIn()
    {
        // Cancelling first stops an earlier blip's tween from fighting the new one.
        LeanTween.cancel(gameObject);
        gameObject.SetActive(true);
        LTDescr td = LeanTween.value(gameObject, 0, 1, shiftDuration / 2);
        td.setEaseInOutCubic();
        td.setOnUpdate(OnShiftUpdate);
        td.setOnComplete(OnShiftInComplete);
    }

    void OnShiftInComplete()
    {
        ShiftOut();
    }

    void ShiftOut()
    {
        LeanTween.cancel(gameObject);
        LTDescr td = LeanTween.value(gameObject, 1, 0, shiftDuration / 2);
        td.setEaseInOutCubic();
        td.setOnUpdate(OnShiftUpdate);
        td.setOnComplete(OnShiftOutComplete);
    }

    void OnShiftOutComplete()
    {
        gameObject.SetActive(false);
    }

    void OnShiftUpdate(float val)
    {
        transform.localScale = new Vector3(baseScale.x, baseScale.y * val, baseScale.z);
    }
}
