/*
 * Asset tying a ship's mesh to the transforms for hardpoints, trails, movement effects, lights and
 * engine glows, plus scale, collision and banking values.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu]
public class ShipModel : ScriptableObject
{
    public MeshData meshData;

    public List<HardpointGroup> hardpoints = new List<HardpointGroup>();
    public List<Transform> vaporTrails = new List<Transform>();
	public List<Transform> movementFx = new List<Transform>();
	public List<Transform> lights = new List<Transform>();

	public List<EngineGlowData> engineGlows = new List<EngineGlowData>();

    public float barrelScale = 1;
    public float bladeScale = 1;

    public float collisionRadius;

    public float maxBankAngle;

    /// <summary>
    /// Pairs a glow's placement transform with its size; serializable so list entries can be edited
    /// in the inspector.
    /// </summary>
    [System.Serializable]
    public class EngineGlowData
    {
        public Transform offset;
        public float size;
    }
}
