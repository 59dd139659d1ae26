public enum AIModes
{
	Idle, Dogfight, Snipe, Patrol, Roam, Surrender, Formation, AttackMine, RamMine, Flank, Retreat,
	ClearObstacle, Harass, Hunt, Escort, Prowl, Circle, Sentry, Turret
}

public enum AIProfiles { Melee, Mook, Hunter, Skirmisher, Defender, Tank, Turret, Artillery, Stalker, Sentry }

/// <summary>
/// Who may pass a room-graph node or path (Node.IsPassable).
/// </summary>
public enum PathingTypes { All, None, Air, Ground }
