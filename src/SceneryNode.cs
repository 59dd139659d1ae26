/*
 * A level-generation node marker. On Awake it moves to the node layer, gets a sphere collider of
 * diameter LevelScale and gets a fresh SceneryInfo stored in info.
 */
using UnityEngine;

public class SceneryNode : MonoBehaviour
{
	public bool isOccupied;

	public bool isCollider;

	public SceneryInfo info;

    public float height = 1f;

    void Awake()
    {
        gameObject.layer = LayerHelper.node;
        gameObject.AddComponent<SphereCollider>().radius = LevelGenerator.Instance.LevelScale / 2f;
        info = gameObject.AddComponent<SceneryInfo>();
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawSphere(transform.position, LevelGenerator.Instance.LevelScale / 4f);
    }
}
