/*
 * Animates a floating score label. Over two seconds it slides from one label height above its spot
 * down to it while fading out, then returns itself to the UI pool.
 */
using PathologicalGames;
using TMPro;
using UnityEngine;

public class ScorePopup : MonoBehaviour {

    TextMeshProUGUI label;
    RectTransform rectTransform;

    void Awake() {
        label = GetComponent<TextMeshProUGUI>();
        rectTransform = GetComponent<RectTransform>();
    }

    public void DisplayScore(float score) {
        label.text = score.ToString();
        var lTween = LeanTween.value(0, 1, 2f);
        lTween.setEaseInOutCubic();
        lTween.setOnUpdate(OnValueUpdate);
        lTween.setOnComplete(OnValueComplete);
    }

    void OnValueUpdate(float val) {
        // With a height of 40 and val of 0.5, the label sits 20 units up at half alpha.
        transform.localPosition = Vector3.up * rectTransform.sizeDelta.y * (1 - val);
        label.color = label.color.SetAlpha(1 - val);
    }

    void OnValueComplete() {
        PoolManager.Pools["UI"].Despawn(transform);
    }
}
