/*
 * Shows one notification line that pops in and then fades away on its own. Set writes the text,
 * moves the object to the first sibling slot and restarts the animation. The animation scales from
 * 1.35 to 1 over 0.3 seconds at full alpha, then after 5 seconds fades to zero over two seconds,
 * after which HasExpired turns true. Hide cuts the sequence short. LastNotificationTime lets a log
 * pick the least recently used display.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class NotificationDisplay : MonoBehaviour {

    TextMeshProUGUI label;

    bool _hasExpired;
    public bool HasExpired {
        get {
            return _hasExpired;
        } private set {
            _hasExpired = value;
        }
    }

    float _lastNotificationTime;
    public float LastNotificationTime {
        get {
            return _lastNotificationTime;
        }
        private set {
            _lastNotificationTime = value;
        }
    }

	void Awake () {
        label = GetComponentInChildren<TextMeshProUGUI>();
        label.text = string.Empty;
	}

    public void Set(string msg) {
        label.text = msg;
        Tween();
        transform.SetAsFirstSibling();
        HasExpired = false;
        LastNotificationTime = Time.time;
    }

    public void Hide() {
        StopAllCoroutines();
        LeanTween.cancel(gameObject);
        label.color = label.color.SetAlpha(0);
        HasExpired = true;
    }

    void Tween() {
        // Both the pending delayed-fade coroutine and any running tween are stopped, so a reused
        // display restarts its timing from zero.
        StopAllCoroutines();
        LeanTween.cancel(gameObject);
        transform.localScale = Vector3.one * 1.35f;
        LeanTween.scale(gameObject, Vector3.one, 0.3f).setEase(LeanTweenType.easeOutCubic);
        label.color = label.color.SetAlpha(1);
        StartCoroutine(DelayedFade());
    }

    IEnumerator DelayedFade() {
        yield return new WaitForSeconds(5);
        var lTween2 = LeanTween.value(gameObject, 1.0f, 0, 2.0f);
        lTween2.setEase(LeanTweenType.easeOutCubic);
        lTween2.setOnUpdate(OnValueCallback);
        lTween2.setOnComplete(OnCompleteCallback);
    }

    void OnValueCallback(float val) {
        label.color = label.color.SetAlpha(val);
    }

    void OnCompleteCallback() {
        HasExpired = true;
    }
}
