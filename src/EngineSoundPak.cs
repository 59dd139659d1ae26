/*
 * Asset holding the movement and rotation engine clips, their volumes and a shared mixer group.
 */
using UnityEngine;
using UnityEngine.Audio;

[CreateAssetMenu]
public class EngineSoundPak : ScriptableObject 
{
	public AudioClip movement;

	public float movementVolume;
	
	public AudioClip rotation;

	public float rotationVolume;

	public AudioMixerGroup mixerGroup;
}
