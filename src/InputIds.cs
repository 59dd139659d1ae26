/// <summary>
/// Rewired action ids (the same numbers as ShipControls' Action* constants).
/// </summary>
public static class InputAction
{
	public const int Interact = 17;
}

public static class InputMaps
{
	public const int Jump = 7;
}
