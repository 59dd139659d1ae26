/*
 * Spawns a copy of the assigned prefab as a child of this object, placed at a local offset with
 * this object's rotation and a uniform scale, and marks that point in the editor.
 */
using UnityEngine;

public class FXSpawner : MonoBehaviour
{
    public GameObject fxPrefab;
    public float scale = 1;
    public Vector3 offset;

    GameObject fx;

    Vector3 SpawnPos { get { return transform.TransformPoint(offset); } }

    public void Init()
    {
        // Init is a plain public method, so the copy only appears when another script calls it.
        fx = Instantiate(fxPrefab, SpawnPos, transform.rotation, transform);
        fx.transform.localScale = Vector3.one * scale;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;
        Gizmos.DrawSphere(SpawnPos, 0.1f);
        Gizmos.DrawRay(SpawnPos, transform.forward/2);
    }
}
