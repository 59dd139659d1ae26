/// <summary>
/// GameSettings' InputPreset (0, 1) is cast into it.
/// </summary>
public enum InputTypes { MouseKeyboard, Joystick }

/// <summary>
/// GameSettings' ControlStyle: 0 relative to camera, 1 relative to ship.
/// </summary>
public enum ControlStyles { Absolute, Relative }

public enum WarningMarkerTypes { LowHull, LowFuel }

/// <summary>
/// Names are the Steam stat names. HSummary treats every value before AvgLevel as a counter.
/// </summary>
public enum StatTypes
{
	NumKillsCommon, NumKillsElite, NumKillsBoss, NumKillsRival, NumRuns, NumData, NumDataPercent, NumTime,
	AvgLevel, AvgData, AvgDataPercent, AvgTime
}
