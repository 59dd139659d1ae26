/*
 * Shows one ship stat as a row of bar images. Init computes the raw stat, normalizes it between
 * the given bounds, then tweens a value from 0 up to that result over 0.5 s, redrawing the bars on
 * each step. GetShipStatValue is static, so the same figure can be computed for any ship without a
 * display.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ShipStatDisplay : MonoBehaviour {
  public Types type;

  private float statPower;

  [SerializeField] private TextMeshProUGUI label;
  [SerializeField] private List<Image> bars = new List<Image>();

  private ShipData shipData;

  public enum Types { MoveSpeed, TurnSpeed, Handling }

  public void Init (ShipData shipData, float statMin, float statMax) {
    this.shipData = shipData;

    float val = GetShipStatValue(shipData, type);

    // Bars are emptied first, so a repeated Init animates up from nothing.
    for (int i = 0; i < bars.Count; i++) bars[i].fillAmount = 0;
    statPower = val.Normalize(statMin, statMax);

    LeanTween.cancel(gameObject);
    LTDescr lt = LeanTween.value(gameObject, 0, statPower, 0.5f);
    lt.setEase(LeanTweenType.easeInOutCubic);
    lt.setOnUpdate(OnBarUpdate);
  }

  public static float GetShipStatValue(ShipData shipData, Types type) {
    // Each base movement value is scaled by its modifier as a fraction, e.g. 10 with modifier 0.2
    // gives 12.
    float moveSpeed = shipData.movement.moveSpeed * (1 + shipData.modifier.moveSpeed);
    float turnSpeed = shipData.movement.turnSpeed * (1 + shipData.modifier.turnSpeed);
    float moveDeccel = shipData.movement.moveDecel * (1 + shipData.modifier.moveDecell);
    float turnDeccel = shipData.movement.turnDecel * (1 + shipData.modifier.turnDecell);
    float turnAccel = shipData.movement.turnAccel * (1 + shipData.modifier.turnAccell);

    switch (type) {
      case Types.MoveSpeed:
        return moveSpeed / moveDeccel;

      case Types.TurnSpeed:
        return turnSpeed / turnDeccel;

      case Types.Handling:
        return moveDeccel + turnDeccel + turnAccel;
    }
    
    return 0;
  }

  private void OnBarUpdate(float val) {
    // A value of 1 fills three bars, and the 0.5 floor keeps half the first bar lit even at 0. For
    // example, 0.5 gives power 1.5, so bar 0 is full, bar 1 is half and bar 2 is empty.
    float power = Mathf.Max(0.5f, val * 3);

    for (int i = 0; i < bars.Count; i++) {
      if (power - i > 0.25f && power - i < 0.75f) {
        bars[i].fillAmount = 0.5f;
      } else if (i < power) {
        bars[i].fillAmount = 1;
      } else {
        bars[i].fillAmount = 0;
      }
    }
  }
}
