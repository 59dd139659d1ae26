/*
 * Barrel meshes and the muzzle's rest offset in barrel space.
 */
using UnityEngine;

[CreateAssetMenu]
public class BarrelData : ScriptableObject
{
	public MeshData bodyMesh;
	public MeshData muzzleMesh;
	public Vector3 restPos;
}
