/*
 * Holds the intro, peace, combat and boss music clips, plus a serializable track type with one
 * clip.
 */
using UnityEngine;

public class Musicscape : MonoBehaviour 
{
	public AudioClip intro;
	public AudioClip peace;
	public AudioClip combat;
	public AudioClip boss;
}

[System.Serializable]
public class MusicTrack
{
	public AudioClip music;
}
