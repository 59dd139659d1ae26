/*
 * Serialized backdrop settings: a terrain object with its position, plus layers that each hold
 * prefabs with a density and a distance band.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BackdropParams : MonoBehaviour
{
    public GameObject terrain;

    public Vector3 terrainPosition;

    public List<BackdropLayer> backdropLayers = new List<BackdropLayer>();
}

[Serializable]
public sealed class BackdropLayer
{
    public float density;

    public bool usesLevelColor;

    public bool canOverlap;

    /// <summary>
    /// The inspector slider keeps minDist and maxDist between 0 and 1.
    /// </summary>
    [Range(0, 1)]
    public float minDist;

    [Range(0, 1)]
    public float maxDist;

    public List<GameObject> prefabs = new List<GameObject>();
}
