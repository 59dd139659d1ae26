// Stand-in for UnityEngine audio (AudioSource, AudioClip, AudioReverbZone) and UnityEngine.Audio mixers: calls accepted, nothing played; mixer values kept.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic, Linear, Custom }
	public enum AudioReverbPreset { Off, Generic, PaddedCell, Room, Bathroom, Livingroom, Stoneroom, Auditorium, Concerthall, Cave, Arena, Hangar, User = 27 }

	public class AudioClip : Object
	{
		public float length;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public Audio.AudioMixerGroup outputAudioMixerGroup;
		public float volume = 1f, pitch = 1f, spatialBlend, minDistance = 1f, maxDistance = 500f, dopplerLevel = 1f, time;
		public bool loop, playOnAwake = true;
		public AudioRolloffMode rolloffMode;

		// Nothing is heard: a source counts as playing from Play until Stop.
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public class AudioReverbZone : Behaviour
	{
		public AudioReverbPreset reverbPreset = AudioReverbPreset.Generic;
		public int room, roomHF, roomLF, reflections;
		public float decayTime = 1.49f, decayHFRatio = 0.83f, reflectionsDelay, HFReference = 5000f, LFReference = 250f, diffusion = 100f, density = 100f;
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> values = new Dictionary<string, float>();

		/// <summary>
		/// Always true, and a value is kept for any name; Unity returns false when the mixer
		/// exposes no parameter of that name.
		/// </summary>
		public bool SetFloat(string name, float value) { values[name] = value; return true; }
	}

	public class AudioMixerGroup : Object { }
}
