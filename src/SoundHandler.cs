/*
 * Destroys its own GameObject once the attached AudioSource has stopped playing.
 */
using UnityEngine;
using UnityEngine.Audio;

public class SoundHandler : MonoBehaviour 
{
	AudioSource audio;

	void Start()
	{
		audio = GetComponent<AudioSource>();
	}

	void LateUpdate()
	{
		if (!audio.isPlaying)
		{
			Object.Destroy(gameObject);
		}
	}
}
