/*
 * Types a string into its TextMeshPro label one character at a time, playing a click for each
 * visible character, and can fade the label out. Display restarts the typing coroutine. FadeOut
 * tweens alpha from 1 to 0 over 4 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;

public class TextDecrypter : MonoBehaviour {
  private TextMeshProUGUI label;
  private string text;
  StringBuilder sb = new StringBuilder();
  private Coroutine typing;

  void Awake() {
    label = GetComponent<TextMeshProUGUI>();
    label.text = string.Empty;
  }

  public void Display(string text, float time) {
    this.text = text;
    label.alpha = 1;
    sb.Remove(0, sb.Length);
    if (typing != null) StopCoroutine(typing);
    // The total time is split evenly across characters, e.g. 2 s over 8 characters is 0.25 s each.
    // Spaces take no time, so text with spaces finishes early.
    typing = StartCoroutine(Timer(time / text.Length));
  }

  public void FadeOut() {
    LeanTween.cancel(gameObject);
    LTDescr lt = LeanTween.value(gameObject, 1, 0, 4);
    lt.setEase(LeanTweenType.easeInOutCubic);
    lt.setOnUpdate(OnFadeCallback);
  }

  private void OnFadeCallback(float val) {
    label.alpha = val;
  }

  IEnumerator Timer(float delayPerCharacter) {
    while (GameManager.IsPaused) yield return new WaitForEndOfFrame();
    // The pause check runs only before typing begins; a pause during the string does not stop it.
    for (int i = 0; i < text.Length; i++) {
      sb.Append(text[i]);
      label.text = sb.ToString();
      if (text[i] != ' ') {
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("Click 06");
        yield return new WaitForSeconds(delayPerCharacter);
      }
    }
  }
}
