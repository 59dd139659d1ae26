/*
 * Asset holding the sound names for a pilot's select, victory, damage and death lines.
 */
using UnityEngine;

[CreateAssetMenu]
public class PilotSoundPak : ScriptableObject 
{
	public string select;
	public string victory;
	public string damage;
	public string death;
}
