/*
 * Plays random ambient sounds around the players' average position. In each unpaused frame, every
 * entry may fire with a chance of spawnFrequency times frame time, but not within minDelay seconds
 * of its last sound.
 */
using System.Collections.Generic;
using UnityEngine;

using DarkTonic.MasterAudio;

public class Soundscape : MonoBehaviour 
{
	public List<SoundscapeData> data = new List<SoundscapeData>();

	private void Update()
	{
		if (GameManager.IsPaused)
		{
			return;
		}
		
		foreach (var emitterData in data)
		{
			// Example: a spawnFrequency of 0.5 at 60 frames per second gives about a 0.83 percent
			// chance per frame, roughly one sound every two seconds.
			if (emitterData.spawnFrequency * Time.deltaTime > Random.Range(0f, 1f) &&
			    Time.time - emitterData.lastSpawnTime > emitterData.minDelay)
			{
				SpawnEmitter(emitterData);
			}
		}

		transform.position = Composer.AveragePlayerPosition;
	}

	private void SpawnEmitter(SoundscapeData emitterData)
	{
		var randomOffset = Random.onUnitSphere * Random.Range(emitterData.minSpawnDist, emitterData.maxSpawnDist);
		// Zeroing y keeps sounds at the listener's height, so the actual distance can fall below
		// minSpawnDist.
		randomOffset.Set(randomOffset.x, 0, randomOffset.z);

		var e = emitterData.sounds.GetRandomElement();
		MasterAudio.PlaySound3DAtVector3AndForget(e, transform.position + randomOffset);
		
		emitterData.lastSpawnTime = Time.time;
	}
}

[System.Serializable]
public class SoundscapeData
{
	public float spawnFrequency;
	public float minDelay;
	public float minSpawnDist;
	public float maxSpawnDist;
	
	[UnityEngine.HideInInspector]
	public float lastSpawnTime;
	
	public List<string> sounds = new List<string>();
}
