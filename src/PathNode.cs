/*
 * Waypoint linked to a next node. In the editor it is drawn as a sphere with a line to its
 * successor.
 */
using UnityEngine;

public class PathNode : MonoBehaviour {

	public PathNode nextNode;
	public float radius;
	public float touchRadius;
	public bool isLocked;

	public PathNode NextNode => nextNode;

	private void OnDrawGizmos()
	{
		Gizmos.DrawWireSphere(transform.position, 2);
		if(nextNode){
			Gizmos.DrawLine(transform.position, nextNode.transform.position);
		}
	}
}
