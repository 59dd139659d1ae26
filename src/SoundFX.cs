/*
 * Plays 3D audio clips from pooled objects. Awake adds one AudioSource per object with full 3D
 * blend and linear rolloff. Create spawns from the FX pool under a parent, and Init resets clip,
 * loop, volume and distances on every reuse; playback waits for Play. Despawn stops the sound,
 * detaches the object and returns it to the pool.
 */
using UnityEngine;
using UnityEngine.Audio;
using PathologicalGames;

public class SoundFX : MonoBehaviour
{
	public AudioMixerGroup		mixer;

	AudioSource					audio;

	public static SoundFX Create(Vector3 pos, Transform parent, AudioClip clip, bool loop, float volume, float minDist, float maxDist)
	{
		SoundFX fx = PoolHelper.Get(PoolHelper.Types.FX).Spawn(Singleton<SharedAssets>.Instance.fx.soundFX.transform, pos, Quaternion.identity, parent)
								.GetComponent<SoundFX>();

		fx.Init(clip, loop, volume, minDist, maxDist);

		return fx;
	}

	void Awake()
	{
		audio = gameObject.AddComponent<AudioSource>();
		audio.outputAudioMixerGroup = mixer;
		audio.playOnAwake = false;
		audio.spatialBlend = 1f;
		audio.rolloffMode = AudioRolloffMode.Linear;
	}

	void Init(AudioClip clip, bool loop, float volume, float minDist, float maxDist)
	{
		audio.clip = clip;
		audio.loop = loop;
		audio.volume = volume;
		audio.minDistance = minDist;
		audio.maxDistance = maxDist;
	}

	public void Play()
	{
		audio.Play();
	}

	public void Stop()
	{
		audio.Stop();
	}

	public void Despawn()
	{
		audio.Stop();
		transform.parent = null;
		PoolHelper.Get(PoolHelper.Types.FX).Despawn(transform);
	}

	public float Volume
	{
		get
		{
			return audio.volume;
		}
		set
		{
			audio.volume = value;
		}
	}
}
