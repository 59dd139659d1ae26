/*
 * Serializable pair of a drop type and its integer value.
 */
using UnityEngine;

[System.Serializable]
public class DropParams {
	public DropTypes dropType;
	public int dropValue;
}
