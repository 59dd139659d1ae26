/*
 * Tracks the ships inside a trigger sphere and reports each entry through a callback. Awake adds
 * the trigger collider. Init must run before use to set the radius and the callback and to enable
 * the component, and Disable switches both off.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShipDetector : MonoBehaviour
{
    List<Ship> _nearbyShips = new List<Ship>();
    public List<Ship> NearbyShips { get { return _nearbyShips; } }

    SphereCollider trigger;
    System.Action<Ship> onActorDetected;

    private void Awake()
    {
        gameObject.layer = (int)Layers.ShipDetector;
        trigger = gameObject.AddComponent<SphereCollider>();
        trigger.isTrigger = true;
    }

    public void Init(float radius, System.Action<Ship> onActorDetected)
    {
        trigger.radius = radius;
        this.onActorDetected = onActorDetected;

        enabled = true;
        trigger.enabled = true;
    }

    public void Disable()
    {
        enabled = false;
        trigger.enabled = false;
    }

    private void OnTriggerEnter(Collider collider)
    {
        var ship = collider.GetComponent<Ship>();
        // The ship is added to the list before the callback runs, so the callback already sees it
        // in NearbyShips.
        NearbyShips.Add(ship);

        if (onActorDetected != null)
        {
            onActorDetected(ship);
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        var ship = collider.GetComponent<Ship>();
        // List.Remove takes out only the first matching entry.
        NearbyShips.Remove(ship);
    }

    private void OnDespawned()
    {
        // Empties the list, since Init does not clear it.
        NearbyShips.Clear();
    }
}
