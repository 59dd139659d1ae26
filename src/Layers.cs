using System.Collections.Generic;

/// <summary>
/// Layer numbers and masks by name, taken from LayerHelper.
/// </summary>
public static class Layers
{
	public const int DEBRIS = LayerHelper.debris;
	public const int DEBRIS_FILTER = LayerHelper.debrisMask;
	public const int Drone = LayerHelper.fx;
	public const int ShipDetector = LayerHelper.shipTrigger;
	public const int Barricade = LayerHelper.dynamicLevel;

	public enum Value { Projectile, Terrain, Ship, Shield, Blockade }

	/// <summary>
	/// Shield is the level layer: the energy barriers (Forcefield, Firewall) sit on it.
	/// </summary>
	public static readonly Dictionary<Value, int> ValueToID = new Dictionary<Value, int>()
	{
		{ Value.Projectile, LayerHelper.projectile },
		{ Value.Terrain, LayerHelper.level },
		{ Value.Ship, LayerHelper.ship },
		{ Value.Shield, LayerHelper.level },
		{ Value.Blockade, LayerHelper.dynamicLevel },
	};
}

public static class LayerMasks
{
	public const int AllShips = LayerHelper.shipMask;
	public const int Projectiles = LayerHelper.projectileMask;
	public const int Terrain = LayerHelper.damageBlockMask;
}

public enum Layer
{
	Static = LayerHelper.level
}
