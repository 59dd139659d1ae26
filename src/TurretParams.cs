/*
 * Serializable placement of one turret: offset, facing and the ShipData it uses.
 */
using System;
using UnityEngine;

[Serializable]
public class TurretParams
{
    public Vector3 offset;
    public Vector3 forward;
    public ShipData prefab;
}
