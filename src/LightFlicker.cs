/*
 * Switches a light on and off at random through a callback, as a two-state timer. When the timer
 * runs out, it rolls the chance of leaving the current state. On success, it calls the callback
 * and waits the new state's time; otherwise it waits the current state's time again. It starts in
 * the off state with the timer at zero, so the first unpaused frame rolls chanceOn.
 */
using System;
using UnityEngine;

public class LightFlicker : MonoBehaviour
{
    float timer;
    bool isOn;
    float chanceOff;
    float chanceOn;
    float timeOff;
    float timeOn;
    Action<bool> lightSwitch;

    public void Init(float chanceOn, float chanceOff, float timeOff, float timeOn, Action<bool> lightSwitch)
    {
        this.chanceOn = chanceOn;
        this.chanceOff = chanceOff;
        this.timeOn = timeOn;
        this.timeOff = timeOff;
        this.lightSwitch = lightSwitch;
    }

    void LateUpdate()
    {
        if (GameManager.IsPaused) { return; }
        timer -= Time.deltaTime;
        if (timer <= 0)
        {
            if (isOn)
            {
                if (RndHelper.Bool(chanceOff))
                {
                    // For example, with chanceOff 0.5 and timeOff 0.1, a successful roll turns the
                    // light off for 0.1 seconds before the next roll.
                    timer = timeOff;
                    lightSwitch(false);
                    isOn = false;
                }
                else
                {
                    timer = timeOn;
                }
            }
            else
            {
                if (RndHelper.Bool(chanceOn))
                {
                    timer = timeOn;
                    lightSwitch(true);
                    isOn = true;
                }
                else
                {
                    timer = timeOff;
                }
            }
        }
    }
}
