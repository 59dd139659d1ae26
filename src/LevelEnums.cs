public enum RoomTypes { PlayerSpawn, Hub, Treasure }

/// <summary>
/// Unknown nodes count as Floor (LevelGenerator places floor on anything not Wall or Hole).
/// </summary>
public enum SceneryTypes { Floor, Wall, Hole, Pillar }

public enum MaskTypes { None, Center }

/// <summary>
/// A* tag the spanning-tree paths of a room are carved with.
/// </summary>
public enum SpanTags { Floor = PathingHelper.floorTag, Hole = PathingHelper.holeTag }
