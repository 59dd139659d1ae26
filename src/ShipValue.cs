/*
 * Shows the player ship's hull or matter as a number over its maximum, easing the number toward
 * each new value instead of jumping. Update detects a change in the live value and starts a tween
 * whose steps land in internalValue. A second check then rewrites the labels only when that
 * animated value or the maximum has moved.
 */
using TMPro;
using UnityEngine;
using System.Text;

public class ShipValue : UIObject {

  [SerializeField] private TextMeshProUGUI labelValue;
  [SerializeField] private TextMeshProUGUI labelMax;
  public ValueTypes type;

  private float internalValue;
  private float displayedValue;
  private float lastValue;
  private float lastMaxValue;
  private StringBuilder sb = new StringBuilder();
  private LTDescr lt;

  public enum ValueTypes { Hull, Shield, Energy }

  private float ValueCurrent {
    get {
      switch (type) {
        case ValueTypes.Hull: return player.Ship.Hull;
        case ValueTypes.Energy: return player.Ship.Matter;
      }

      return -1;
    }
  }

  private float ValueMax {
    get {
      switch (type) {
        case ValueTypes.Hull: return player.Ship.MaxHull;
        case ValueTypes.Energy: return player.Ship.MaxMatter;
      }

      return -1;
    }
  }

  void Update () {
    if (player == null) print(name);

    if (player.Ship) {
      // displayed value on label
      if (lastValue != ValueCurrent) {
        lastValue = ValueCurrent;

        LeanTween.cancel(gameObject);
        // The tween starts from the animated value, not the last target, so a change arriving
        // mid-animation continues from what is on screen.
        lt = LeanTween.value(gameObject, internalValue, ValueCurrent, 0.5f);
        lt.setEase(LeanTweenType.easeOutSine);
        lt.setOnUpdate(OnUpdateValue);
      }

      // update label
      if (displayedValue != internalValue || lastMaxValue != ValueMax) {
        displayedValue = internalValue;
        lastMaxValue = ValueMax;
        // Rounding up means any fraction still shows, e.g. 49.3 is drawn as 50.
        if (labelValue) labelValue.text = Mathf.CeilToInt(displayedValue).ToString();
        if (labelMax) labelMax.text = Mathf.CeilToInt(ValueMax).ToString();
      }
    }
  }

  private void OnUpdateValue (float val) {
    internalValue = val;
  }
}
