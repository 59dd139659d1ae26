using System;

/// <summary>
/// Ships spawned where a ship dies: 0 to count copies of prefab.
/// </summary>
[Serializable]
public class OnDeathSpawnParams
{
	public ShipData prefab;
	public int count;
}
