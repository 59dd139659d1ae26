/*
 * Drives a UI Image bar from the player's ship each frame, easing its fill toward the ship's
 * matter percentage and blinking its colour when that value is low.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnergyDisplay : UIObject
{
    private Image bar;

    private void Start ()
    {
        bar = GetComponent<Image>();
    }

    private void Update ()
    {
        if (player.Ship)
        {
            // A ship that is not alive counts as empty, so the bar drains toward 0.
            float fuel = (player.Ship.State != Ship.StateTypes.Alive) ? 0 : player.Ship.MatterPercent;

            // The fill moves at most 1.2 per second, so a full bar empties in about 0.83 seconds.
            bar.fillAmount = Mathf.MoveTowards(bar.fillAmount, fuel, 1.2f * Time.deltaTime);

            if (fuel < 0.15f)
            {
                // Sin(t*16)+0.5 rounds to 0 or 1 for almost every frame, so alpha flips between 0
                // and 0.5 about every 0.2 seconds.
                bar.color = Singleton<GlobalColours>.Instance.GetColor(GlobalColours.Types.Fuel).SetAlpha(0.5f * Mathf.RoundToInt(Mathf.Sin(Time.time * 16) + 0.5f));
            }
            else
            {
                bar.color = Singleton<GlobalColours>.Instance.GetColor(GlobalColours.Types.Fuel).SetAlpha(0.5f);
            }
        }
    }
}
