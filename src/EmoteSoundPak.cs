/*
 * Asset holding the sound names for alert, attack, death and idle emotes.
 */
using UnityEngine;

[CreateAssetMenu]
public class EmoteSoundPak : ScriptableObject 
{
	public string alert;
	public string attack;
	public string death;
	public string idle;
}
