using System;
using UnityEngine;

/// <summary>
/// Prefabs the GameManager instantiates for each player.
/// </summary>
[Serializable]
public class PlayerPrefabs
{
	public GameObject eventSystem;
	public GameObject input;
	public ShipCamera shipCamera;
	public Camera uiCamera;
	public Camera uiGlowCamera;
}
