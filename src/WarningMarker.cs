/*
 * Shows or hides a warning image each frame from the ship's hull or matter level, and plays a
 * pop-in animation when the warning appears.
 */
using UnityEngine;
using UnityEngine.UI;

public class WarningMarker : UIObject
{
    [SerializeField] WarningMarkerTypes type;

    Image image;

    void Awake()
    {
        image = GetComponent<Image>();
    }
	
    void LateUpdate()
    {
        bool show = false;
        switch(type)
        {
            case (WarningMarkerTypes.LowHull):
                show = player.Ship.HullPercent < 0.33f;
                break;
            case (WarningMarkerTypes.LowFuel):
                show = player.Ship.MatterPercent < 0.15f;
                break;               
        }

        // Only the change from hidden to shown starts the pop-in: running tweens are cancelled,
        // the scale jumps to 2 and eases back to 1 over 0.5 seconds, so a warning that stays on
        // does not restart it.
        if(show && image.enabled == false)
        {
            image.enabled = true;
            LeanTween.cancel(gameObject);
            transform.localScale = Vector3.one * 2f;
            LeanTween.scale(gameObject, Vector3.one, 0.5f).setEase(LeanTweenType.easeInOutCubic);
        }

        else if(show == false && image.enabled)
        {
            image.enabled = false;
        }
	}
}
