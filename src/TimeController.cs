using UnityEngine;

/// <summary>
/// The scale passed in is relative to the values read in Awake, so 1 always means the editor's
/// settings.
/// </summary>
public class TimeController : Singleton<TimeController>
{
    // Store the initial time scale value to avoid overwriting the settings from the editor
    private float cachedTimeScale;

    private float cachedFixedTimeScale;

    // Cache the current time scale in order to restore on Resume
    private float lastTimeScale = 1.0f;

    private float resumeTimeScale;

    private void Awake()
    {
        cachedTimeScale = Time.timeScale;
        // Fixed delta time is scaled by the same factor, so physics steps per game second stay
        // constant. For example, a 0.02 base at scale 0.5 gives 0.01.
        cachedFixedTimeScale = Time.fixedDeltaTime;
    }

    /// <summary>
    /// Sets the game time scale
    /// </summary>
    /// <param name="timeScale">Time scale multiplier to apply</param>
    public void SetTimeScale(float timeScale)
    {
        Time.timeScale = cachedTimeScale * timeScale;
        Time.fixedDeltaTime = cachedFixedTimeScale * timeScale;
        lastTimeScale = timeScale;
    }

    /// <summary>
    /// Resets the game time scale to normal. Can be resumed
    /// </summary>
    public void Pause()
    {
        // Pause saves the current multiplier and then returns time to normal speed rather than
        // stopping it; Resume puts the saved multiplier back.
        resumeTimeScale = lastTimeScale;
        SetTimeScale(1.0f);
    }

    /// <summary>
    /// Resumes the game time if it's been paused
    /// </summary>
    public void Resume()
    {
        // If Pause was never called, resumeTimeScale is still 0, so this sets both timeScale and
        // fixedDeltaTime to 0.
        SetTimeScale(resumeTimeScale);
    }
}
