/*
 * Serializable holder for a single Ship reference, editable as a field.
 */
using System;
using UnityEngine;

[Serializable]
public class ShipOption
{
    public Ship ship;
}
