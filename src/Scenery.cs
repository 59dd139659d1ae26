/*
 * A placed scenery piece that, on Start, rolls subWeight once to decide whether its optional
 * sub-object appears. If it does, its effects are restarted with per-instance variation.
 */
using System;
using UnityEngine;

public class Scenery : MonoBehaviour
{
    public SceneryTypes type;

    public Vector2Int size;

    public int level;

	[SerializeField]
	GameObject subObject;

	[Range(0f, 1f)]
	[SerializeField]
	float subWeight;

	void Start()
	{
		if (subObject)
		{
			if (RndHelper.Bool(subWeight))
			{
				subObject.SetActive(true);
				ParticleSystem[] componentsInChildren = subObject.GetComponentsInChildren<ParticleSystem>(true);
				foreach (ParticleSystem particleSystem in componentsInChildren)
				{
					particleSystem.Clear();
					particleSystem.Play();
				}
                Light[] componentsInChildren2 = subObject.GetComponentsInChildren<Light>(true);
                foreach (Light light in componentsInChildren2)
                {
                    // Lights take the current level's fog colour run through Normalize, then have
                    // their intensity and range scaled by RndHelper.Mod(0.25f).
                    light.color = Composer.Level.environment.atmosphere.fogColor.Normalize();
                    light.intensity *= RndHelper.Mod(0.25f);
                    light.range *= RndHelper.Mod(0.25f);
                }
                AudioSource[] componentsInChildren3 = subObject.GetComponentsInChildren<AudioSource>(true);
                foreach (AudioSource audioSource in componentsInChildren3)
                {
                    // Starting each clip at a random point keeps copies of the same sound from
                    // playing in step.
                    audioSource.time = UnityEngine.Random.Range(0f, audioSource.clip.length);
                }
            }
			else
			{
				subObject.SetActive(false);
			}
		}
	}
}
