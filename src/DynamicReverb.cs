/*
 * Shapes a reverb zone from the space around the players. Each frame it casts one horizontal ray
 * from their average position, and once eight rays spread around the vertical axis are done, it
 * blends a wall reverb preset and an open reverb preset from the environment generator by the mean
 * hit distance. Room presets replace both whenever any roof is hidden.
 */
using UnityEngine;

public class DynamicReverb : MonoBehaviour 
{
	private AudioReverbZone reverbZone;

	int sampleCount = 8;
	private int sampleIndex;

	int samplesPerPrame = 1;

	float sampleMaxDist = 15f;
	private float sampleDistBuffer;

	private float avgSampleDist;

	private void Awake()
	{
		reverbZone = gameObject.AddComponent<AudioReverbZone>();
		reverbZone.reverbPreset = AudioReverbPreset.User;
	}

	private void Update()
	{
		for (int i = 0; i < samplesPerPrame; i++)
		{
			// Integer math gives eight directions 45 degrees apart; a sampleIndex of 3 gives
			// 360*3/8 = 135 degrees around y.
			var dir = Quaternion.Euler(new Vector3(0, 
				360 * sampleIndex / sampleCount)) * Vector3.forward;
			
			RaycastHit hit;
			// A miss counts as the full 15 units, so the average always stays between 0 and 15.
			if (Physics.Raycast(Composer.AveragePlayerPosition, dir, out hit, sampleMaxDist, (1 << 16) | (1 << 8) | (1 << 4) | (1 << 3) | (1 << 2) | (1 << 1)))
			{
				sampleDistBuffer += hit.distance;
			}
			else
			{
				sampleDistBuffer += sampleMaxDist;
			}
			
			sampleIndex++;
		}
		
		// The buffer collects over several frames; only when all eight rays are in is it averaged
		// and cleared.
		if (sampleIndex == sampleCount)
		{
			sampleIndex = 0;
			
			avgSampleDist = sampleDistBuffer / sampleCount;
			sampleDistBuffer = 0;
			
			var wallZone = Singleton<EnvironmentGenerator>.Instance.wallReverb;
			var enviroZone = Singleton<EnvironmentGenerator>.Instance.enviroReverb;

			if (Roof.IsAnyRoofHidden)
			{
				wallZone = Singleton<EnvironmentGenerator>.Instance.roomWallReverb;
				enviroZone = Singleton<EnvironmentGenerator>.Instance.roomReverb;
			}

			// Example: an average of 6 gives an outerness of 0.4, so each property below is 60
			// percent wall preset and 40 percent environment preset.
			var outerness = avgSampleDist / sampleMaxDist;
			var innerness = 1 - outerness;
			
			//Now take the averages to locations to get the reverb zone
			reverbZone.room = Mathf.RoundToInt((wallZone.room * innerness) + (enviroZone.room * outerness));
			
			reverbZone.roomHF = Mathf.RoundToInt((wallZone.roomHF * innerness) + (enviroZone.roomHF * outerness));
			reverbZone.roomLF = Mathf.RoundToInt((wallZone.roomLF * innerness) + (enviroZone.roomLF * outerness));
			reverbZone.decayTime = ((wallZone.decayTime * innerness) + (enviroZone.decayTime * outerness));
			reverbZone.decayHFRatio = ((wallZone.decayHFRatio * innerness) + (enviroZone.decayHFRatio * outerness));
			reverbZone.reflections = Mathf.RoundToInt((wallZone.reflections * innerness) + (enviroZone.reflections * outerness));
			reverbZone.reflectionsDelay = ((wallZone.reflectionsDelay * innerness) + (enviroZone.reflectionsDelay * outerness));
			reverbZone.HFReference = ((wallZone.HFReference * innerness) + (enviroZone.HFReference * outerness));
			reverbZone.LFReference = ((wallZone.LFReference * innerness) + (enviroZone.LFReference * outerness));
			reverbZone.diffusion = ((wallZone.diffusion * innerness) + (enviroZone.diffusion * outerness));
			reverbZone.density = ((wallZone.density * innerness) + (enviroZone.density * outerness));
		}
	}
}
