/*
 * Movement multipliers for a ground type. Update finds the nearest node of the active A* grid
 * graph and swaps the caller's modifier, passed by ref, for the preset matching that node's tag; a
 * missing node or unmapped tag leaves it as is.
 */
using UnityEngine;
using System;

[Serializable]
public class TerrainModifier
{
    public float moveMod;
    public float turnMod;
    public float decellMod;
    public float accellMod;
	public float hoverMod;

    public TerrainModifier(float moveMod, float turnMod, float decelMod, float accelMod, float hoverMod)
    {
        this.moveMod = moveMod;
        this.turnMod = turnMod;

        this.decellMod = decelMod;
        this.accellMod = accelMod;

		this.hoverMod = hoverMod;
	}

    static TerrainModifier metal = new TerrainModifier(1f, 1f, 1f, 1f, 1f);
    static TerrainModifier sand = new TerrainModifier(1f, 0.66f, 0.66f, 0.66f, 1f);
    static TerrainModifier water = new TerrainModifier(0.5f, 0.5f, 0.5f, 0.5f, 1f);
	static TerrainModifier hole = new TerrainModifier(0.5f, 0.5f, 0.5f, 0.5f, 3f);

	public static void Update(Vector3 pos, ref TerrainModifier modifier)
	{
		var info = Pathfinding.AstarData.active.data.gridGraph.GetNearest(pos);
		if (info.node != null)
		{
			modifier = TerrainModifier.Get(info.node.Tag) ?? modifier;
		}
	}

	/// <summary>
	/// Only tag 5 (metal) and tag 8 (hole) map to a preset; other tags give null, which Update
	/// treats as keeping the current modifier.
	/// </summary>
	public static TerrainModifier Get(uint tag)
	{
		switch (tag)
		{
			case 5: return metal;
			case 8: return hole;
			default: return null;
		}
	}
}
