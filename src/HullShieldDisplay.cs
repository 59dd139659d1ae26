/*
 * Shows the ship's total health as "current/max" and tweens the shown current value over half a
 * second whenever health changes. lastValue detects a change and restarts the tween from
 * internalValue, and the tween writes back into internalValue through OnUpdateValue. The label
 * text is rebuilt only when that value or the maximum changes.
 */
using UnityEngine;
using TMPro;

public class HullShieldDisplay : UIObject
{
    public TextMeshProUGUI label;

    private float internalValue;

    private float displayedValue = 0;

    private float lastValue;

    private float lastMaxValue;

    private LTDescr lt;

    private void Update()
    {
        if (player.Ship)
        {
            if (lastValue != player.Ship.TotalHealth)
            {
                lastValue = player.Ship.TotalHealth;
                LeanTween.cancel(gameObject);
                // Starting from internalValue rather than the old health lets a hit during a
                // running tween continue from the value currently shown.
                lt = LeanTween.value(gameObject, internalValue, player.Ship.TotalHealth, 0.5f);
                lt.setEase(LeanTweenType.easeOutSine);
                lt.setOnUpdate(OnUpdateValue);
            }

            if (displayedValue != internalValue || lastMaxValue != player.Ship.TotalMaxHealth)
            {
                displayedValue = internalValue;
                lastMaxValue = player.Ship.TotalMaxHealth;
                // Ceiling rounding means a fractional remainder such as 0.2 shows as 1 rather than
                // 0.
                label.text = $"{Mathf.CeilToInt(displayedValue)}/{Mathf.CeilToInt(player.Ship.TotalMaxHealth)}";
            }
        }
    }

    private void OnUpdateValue(float val)
    {
        internalValue = val;
    }
}
