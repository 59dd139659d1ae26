/// <summary>
/// Ship classes. Ship's heroMask (41 = bits 0, 3, 5) picks Player, Boss and Rival, the ships that
/// spin when they die.
/// </summary>
public enum ShipClasses
{
	Player = 0,
	Common = 1,
	Elite = 2,
	Boss = 3,
	Structure = 4,
	Rival = 5,
	Turret,
	Ignore,
	Human
}

public enum MovementTypes { Hover, Ground, Stationary }

/// <summary>
/// Index into ShipModelData.hardpoints.
/// </summary>
public enum ShipHardpoints { Primary, Secondary, Syncfire }

public enum DriveTypes { Boost, Dash, Blink }

public enum EmoteTypes { Idle, Alert, Attack, Death }
