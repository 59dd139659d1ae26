/*
 * A trigger volume that activates enterTarget when a player-class Ship enters it and, if one-shot,
 * switches itself off afterwards.
 */
using UnityEngine;

public class RTriggerZone : MonoBehaviour
{
	public RObject enterTarget;

	public bool isOneshot = true;

    void Awake()
    {
        // The layer and the isTrigger flag are set at startup so the collider raises
        // OnTriggerEnter instead of blocking ships.
        gameObject.layer = LayerHelper.shipTrigger;
        GetComponent<Collider>().isTrigger = true;
    }

    void OnTriggerEnter(Collider collider)
	{
		Ship component = collider.GetComponent<Ship>();
		if (component.ShipClass == ShipClasses.Player)
		{
			if (!enterTarget)
			{
				Debug.LogError(name + " " + transform.parent.parent.name + " trigger target is null");
			}
			enterTarget.Activate();
			OnTriggered();
		}
	}

    void OnTriggered()
	{
		if (isOneshot)
		{
			// Deactivating the GameObject stops further trigger events, so the target fires only
			// once.
			gameObject.SetActive(false);
		}
	}

    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        if (enterTarget)
        {
            Gizmos.DrawLine(transform.position, enterTarget.transform.position);
        }
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawWireCube(Vector3.zero, GetComponent<BoxCollider>().size);
    }
}
