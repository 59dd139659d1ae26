/// <summary>
/// Bonus to an AI ship's thinking, bursts and aim, added up by Ship (reset with default()).
/// </summary>
public struct AIModifier
{
	public float thinkRate, burstTime, predictionBonus;
}

/// <summary>
/// Extra data and credits a ship drops, as fractions added to 1 (reset with default()).
/// </summary>
public struct DropModifer
{
	public float data, credits;
}
