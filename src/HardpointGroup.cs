/*
 * Serializable list of transforms kept together as one group of hardpoints.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class HardpointGroup
{
	public List<Transform> points = new List<Transform>();
}
