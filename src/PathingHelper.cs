/*
 * Tag numbers with matching bit masks, plus a helper that marks an axis-aligned box on the A*
 * graphs as walkable or blocked.
 */
using UnityEngine;

public class PathingHelper {

	public const int wallTag = 1;
	public const int dangerTag = 3;
	public const int mineTag = 4;
	public const int floorTag = 5;
	public const int doorTag = 6;
	public const int borderTag = 7;
	public const int holeTag = 8;

	/// <summary>
	/// Each mask sets the bit numbered by its tag, e.g. floorTag 5 gives 32.
	/// </summary>
	public const int wallMask = 1 << wallTag;	
	public const int dangerMask = 1 << dangerTag;
	public const int mineMask = 1 << mineTag;
	public const int floorMask = 1 << floorTag;
	public const int doorMask = 1 << doorTag;
	public const int borderMask = 1 << borderTag;
	public const int holeMask = 1 << holeTag;

	public static void ModifyPathing(Vector3 pos, Vector3 size, bool blockPathing){
		Pathfinding.GraphUpdateObject guo = new Pathfinding.GraphUpdateObject();
		Bounds bounds = new Bounds(pos, size);
		guo.bounds = bounds;
		guo.modifyWalkability = true;
		// Walkability is set to the inverse of blockPathing, so passing true blocks the nodes
		// inside the bounds.
		guo.setWalkability = !blockPathing;
		Pathfinding.AstarData.active.UpdateGraphs(guo);
	}
	
}
