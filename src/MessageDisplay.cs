/*
 * Shows timed text messages on named labels. Each instance registers itself in a static dictionary
 * under indexName in Awake and leaves it in OnDestroy, so the static DisplayMessage and
 * ResetDisplay calls can reach it by name. Display stores the message settings and restarts the
 * pop-in tweens. Update then sets the label colour every frame from duration, flashFreq and
 * localTime.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;

public class MessageDisplay : UIObject {

    public string indexName;

    static Dictionary<string, MessageDisplay> displays = new Dictionary<string, MessageDisplay>();

    TextMeshProUGUI label;
    float duration;
    Color textColor;
	float flashFreq;
    float localTime;

    void Awake () {
        label = GetComponent<TextMeshProUGUI>();
        label.text = string.Empty;
        // Dictionary.Add throws if two displays share the same indexName.
        displays.Add(indexName, this);
	}

    void Update() {
        // A negative duration keeps the message at full textColor with no timeout and no fade.
        if (duration >= 0) {
            if (localTime < duration) {
				if(flashFreq > 0) {
					// In flash mode the alpha follows sin(time * flashFreq) + 0.5, which swings
					// between -0.5 and 1.5.
					label.color = textColor.SetAlpha(Mathf.Sin(Time.time * flashFreq) + 0.5f);
				} else {
					// Quadratic fade: with duration 2, at localTime 1 the alpha is 1 - 0.25 =
					// 0.75.
					label.color = textColor.SetAlpha(1 - Mathf.Pow(localTime / duration, 2));
				}
                localTime += Time.deltaTime;
                if (localTime >= duration) {
                    label.color = textColor.SetAlpha(0);
                }
            } else {
                label.color = label.color.SetAlpha(0);
            }
        } else {
            label.color = textColor;
        }
    }

    public void Display(string message, float duration, Color textColor, float flashFreq = -1) {
        label.text = message;
        this.duration = duration;
        this.textColor = textColor;
		this.flashFreq = flashFreq;
        localTime = 0;
        // The label pops in from 1.5 times its size to normal over half a second. Earlier tweens
        // on this object are cancelled first so they don't overlap.
        transform.localScale = Vector3.one * 1.5f;
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, Vector3.one, 0.5f).setEase(LeanTweenType.easeInOutCubic);

        label.alpha = 0;
        LeanTween.alphaText(label.rectTransform, 1, 0.5f).setEase(LeanTweenType.easeInOutCubic);
    }

	public static void DisplayMessage(string displayName, string message, float duration, Color textColor, float flashFreq = -1) {
        MessageDisplay display = null;
        // An unknown name is silently ignored here, while the indexer in ResetDisplay throws for
        // one.
        displays.TryGetValue(displayName, out display);
        if(display != null) {
			display.Display(message, duration, textColor, flashFreq);
        }
    }

	public static void ResetDisplay(string displayName) {
		displays[displayName].Reset();
	}

	void Reset() {
		// A zero duration sends Update to its else branch, so the label stays transparent until
		// the next Display.
		duration = 0.0f;
		flashFreq = 0.0f;
		label.alpha = 0.0f;
	}

    void OnDestroy () {
        displays.Remove(indexName);
    }
}
