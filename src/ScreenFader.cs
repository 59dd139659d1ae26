/*
 * Drives a full-screen image's alpha to fade the view in from black over 6 seconds or out to black
 * over 2.
 */
using UnityEngine.UI;
using UnityEngine;

public class ScreenFader : Singleton<ScreenFader> {

    Image image;

    void Awake() {
        image = GetComponent<Image>();
        image.color = image.color.SetAlpha(0);
    }

    public void FadeFromBlack() {
		// Cancelling first stops an earlier fade from fighting the new one over the colour.
		LeanTween.cancel (gameObject);
		LeanTween.value (gameObject, 1, 0, 6).setEaseInOutCubic().setOnUpdate(AlphaCallback);
    }

    public void FadeToBlack() {
		LeanTween.cancel (gameObject);
		LeanTween.value (gameObject, 0, 1, 2).setEaseInOutCubic().setOnUpdate(AlphaCallback);
    }

	void AlphaCallback(float val) {
		// The colour is forced to black on each step, whatever the image's own colour.
		image.color = Color.black.SetAlpha(val);
	}
}
