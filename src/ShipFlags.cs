/*
 * Serializable pair of flags marking a ship as stun resistant or as a generator.
 */
using System;
using UnityEngine;

[Serializable]
public class ShipFlags
{
    public bool stunResistant;
    public bool generator;
}
