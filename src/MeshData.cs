using System;
using UnityEngine;

/// <summary>
/// A mesh with its material and the local scale and rotation (Euler degrees) it is shown with.
/// </summary>
[Serializable]
public class MeshData
{
	public Mesh mesh;
	public Material material;
	public Vector3 scale = Vector3.one;
	public Vector3 rotation;
}
