/// <summary>
/// A* node tags read as ground types (see PathingHelper and TerrainModifier).
/// </summary>
public enum Terrain
{
	Path = PathingHelper.floorTag,
	Hole = PathingHelper.holeTag
}

public static class UNavmesh
{
	/// <summary>
	/// StaticChecked is the floor tag (statics and treasure stand on floor); SpawnOnly is the
	/// spawn tag of Level.NodeTags.
	/// </summary>
	public enum Tags
	{
		SpawnOnly = (int)Level.NodeTags.Spawn,
		StaticChecked = PathingHelper.floorTag
	}
}
