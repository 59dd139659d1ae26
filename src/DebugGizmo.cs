/*
 * Draws a colored sphere at the object's position, plus a wire cube when the cube size is
 * non-zero, as a visual debug marker. Create builds a new GameObject that carries this component.
 */
using System.Collections.Generic;
using UnityEngine;


public class DebugGizmo : MonoBehaviour
{
    public Color color;
    public float radius;
    public Vector3 cube;
    public List<GameObject> objects = new List<GameObject>();

    void OnDrawGizmos()
    {
        Gizmos.color = color;
        Gizmos.DrawSphere(transform.position, radius);

        if(cube != Vector3.zero)
        {
            Gizmos.DrawWireCube(transform.position, cube);
        }
    }

    public static DebugGizmo Create(Vector3 pos, float radius, Color color, string name = "Debug Gizmo", Transform parent = null)
    {
        GameObject obj = new GameObject(name);
        obj.transform.position = pos;
        // The position is set before parenting, and the parent setter keeps world position, so the
        // marker stays exactly at pos.
        obj.transform.parent = parent;
        DebugGizmo gizmo = obj.AddComponent<DebugGizmo>();
        gizmo.radius = radius;
        gizmo.color = color;

        return gizmo;
    }

}
