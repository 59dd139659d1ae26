/*
 * Lines a wall strip with random detail meshes from a RoomEnvironment. Init walks along the
 * object's right axis from its left edge. For each piece it casts two rays forward against level
 * geometry, one at the piece's start and one at its end. It places the piece at the midpoint of
 * the two hits, facing the summed normals. It stops when the strip's width is used up or a ray
 * misses. OnDrawGizmos draws the strip's box and its forward direction.
 */
using UnityEngine;
using Pathfinding;

public class RDetailer : MonoBehaviour
{
	public RDetailer()
	{

	}

	public void Init(RoomEnvironment env)
	{
		float length = 0;

		while (true)
		{
			var go = env.details.GetRandomElement();
			var mesh = go.GetComponent<MeshFilter>().sharedMesh;

			Vector3 size;
			// Scales the piece so its height matches the object's world height. For example, a
			// lossyScale.y of 4 and an extents.y of 2 give 1. Width is capped at lossyScale.x, and
			// depth is fixed so the piece is 0.24 units deep.
			size = (Vector3.one / 2 * transform.lossyScale.y) / mesh.bounds.extents.y;
			size.Set(Mathf.Min(size.x, transform.lossyScale.x), size.y, 0.12f / mesh.bounds.extents.z);

			RaycastHit backHit, forwardHit;
			var pos = transform.position;
			// Rays start one lossyScale.z behind the centre and reach twice that far, so they
			// cross the whole box from back to front.
			pos -= transform.forward * transform.lossyScale.z;
			pos -= transform.right * transform.lossyScale.x / 2;
			pos += transform.right * length;
			var envLayers = LayerHelper.levelMask;

			if (!Physics.Raycast(pos, transform.forward, out backHit, transform.lossyScale.z * 2, envLayers))
			{
                print("No hit 1");
				break;
			}

			pos += transform.right * (size.x * mesh.bounds.size.x);
			length += size.x * mesh.bounds.size.x;

			// Stops before placing a piece that would run past the strip's width.
			if (length > transform.lossyScale.x)
			{
				break;
			}

			if (!Physics.Raycast(pos, transform.forward, out forwardHit, transform.lossyScale.z * 2, envLayers))
			{
				print("No hit 2");
				break;
			}

			var hitPos = (backHit.point + forwardHit.point) / 2;
			// Summing the two normals averages the surface directions at both ends; LookRotation
			// turns the piece along that average.
			var normal = backHit.normal + forwardHit.normal;
			var rot = Quaternion.LookRotation(normal, Vector3.up);
			var go2 = Instantiate(go, hitPos, rot);
			go2.transform.localScale = size;
			go2.transform.parent = transform.parent;
			RScenery.UpdateMaterial(go2, env);
		}
	}

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.green;
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
		Gizmos.DrawLine(Vector3.zero, Vector3.forward * 2);
	}
}
