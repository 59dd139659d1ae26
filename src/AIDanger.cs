/*
 * Puts its object on the danger layer and adds a trigger sphere in Awake; Radius then reads and
 * writes that sphere's radius.
 */
using UnityEngine;

public class AIDanger : MonoBehaviour
{
    private SphereCollider collider;

    public float Radius 
    {
        get { return collider.radius; }
        set { collider.radius = value; }
    }

    void Awake()
    {
        gameObject.layer = LayerHelper.danger;

        collider = gameObject.AddComponent<SphereCollider>();
        collider.isTrigger = true;
    }
}
