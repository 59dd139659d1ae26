/*
 * Asset giving a casing's mesh and impact sound; ejectionSpeed is shared by every casing.
 */
using UnityEngine;

[CreateAssetMenu]
public class BulletcasingData : ScriptableObject {
	public MeshData meshData;
    public StringValue collisionSound;

    public const float ejectionSpeed = 6f;
}
