/*
 * A trigger sphere that lists pickups entering its radius and calls an optional callback on each
 * entry. Init sets the radius and callback and relies on Awake having added the collider first.
 * LateUpdate drops entries that were destroyed or deactivated without a trigger exit, such as
 * pickups returned to a pool.
 */
using System.Collections.Generic;
using UnityEngine;


public class PickupDetector : MonoBehaviour
{
    //-------------------------------------------------
    #region Variables.
    private System.Action<Pickup> onPickupDetected;
    #endregion
    public List<Pickup> NearbyPickups { get { return _nearbyPickups; } }
    private List<Pickup> _nearbyPickups = new List<Pickup>();

    //-------------------------------------------------
    #region Awake.
    private void Awake()
    {
        gameObject.layer = LayerHelper.pickupTrigger;

        SphereCollider collider = gameObject.AddComponent<SphereCollider>();
        collider.isTrigger = true;
    }
    #endregion


    //-------------------------------------------------
    #region LateUpdate.
    private void LateUpdate()
    {
        // Walks backwards so RemoveAt does not skip the entry that slides into the freed index.
        for (int i = NearbyPickups.Count - 1; i >= 0; i--)
        {
            Pickup pickup = NearbyPickups[i];

            if (!pickup || !pickup.gameObject.activeSelf)
            {
                NearbyPickups.RemoveAt(i);
            }
        }
    }
    #endregion


    //-------------------------------------------------
    #region Public - General Methods.
    public void Init(float radius, System.Action<Pickup> onPickupDetected)
    {
        GetComponent<SphereCollider>().radius = radius;
        this.onPickupDetected = onPickupDetected;
    }
    #endregion


    //-------------------------------------------------
    #region Trigger Methods.
    private void OnTriggerEnter(Collider collider)
    {
        Pickup pickup = collider.GetComponent<Pickup>();
        // There is no duplicate check: a pickup that enters twice is listed twice, and each exit
        // removes one entry.
        NearbyPickups.Add(pickup);

        if (onPickupDetected != null)
        {
            onPickupDetected(pickup);
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        Pickup pickup = collider.GetComponent<Pickup>();
        NearbyPickups.Remove(pickup);
    }

    private void OnDespawned()
    {
        // Empties the list so a reused detector starts without stale pickups.
        NearbyPickups.Clear();
    }
    #endregion
}
