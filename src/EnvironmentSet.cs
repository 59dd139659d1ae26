/*
 * Inspector data for one environment: sky material, lookup textures, height fog settings,
 * atmosphere, room look, effect prefabs, soundscape and backdrop.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnvironmentSet : MonoBehaviour
{
    public Material sky;

    public Texture2D LUT;

    public Texture2D backdropLUT;

    /// <summary>
    /// EnvironmentGenerator treats -1 as no height fog and uses any other value as the fog height.
    /// </summary>
    public float fogHeight = -1.0f;

    public float fogHeightDensity;

    public float fogStartDistance;

    public Vector3 backdropPosition;

    public List<Atmosphere> atmospheres;

    public Atmosphere atmosphere;

    public RoomEnvironment roomEnv;

    public List<GameObject> fxPrefabs = new List<GameObject>();

    public Soundscape soundscape;

    public GameObject backdrop;
}
