// Stand-in for DarkTonic.MasterAudio: sound calls accepted and nothing played; playlists kept by name.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public static class MasterAudio
	{
		public enum SongFadeInPosition { NewClipFromBeginning, NewClipFromLastKnownPosition, SynchronizeClips }

		public class Playlist
		{
			public enum CrossfadeTimeMode { UseMasterSetting, Override }

			public string playlistName;
			public CrossfadeTimeMode crossfadeMode;
			public float crossFadeTime;
			public SongFadeInPosition songTransitionType;
			public List<AudioClip> songs = new List<AudioClip>();
		}

		static readonly List<Playlist> playlists = new List<Playlist>();
		public static string CurrentPlaylistName;
		public static string CurrentPlaylistClip;

		/// <summary>
		/// logIfMissing is ignored, so a missing name silently gives null, where MasterAudio logs
		/// an error.
		/// </summary>
		public static Playlist GrabPlaylist(string name, bool logIfMissing = true)
		{
			return playlists.Find(p => p.playlistName == name);
		}

		public static void CreatePlaylist(Playlist playlist, bool errorOnDuplicate)
		{
			// errorOnDuplicate is ignored: a duplicate name is silently skipped, and the first
			// playlist of that name stays.
			if (GrabPlaylist(playlist.playlistName) == null) playlists.Add(playlist);
		}

		public static void DeletePlaylist(string name)
		{
			playlists.RemoveAll(p => p.playlistName == name);
		}

		public static void AddSongToPlaylist(string name, AudioClip song)
		{
			GrabPlaylist(name)?.songs.Add(song);
		}

		public static void StartPlaylist(string name) => CurrentPlaylistName = name;

		public static void TriggerPlaylistClip(string clipName) => CurrentPlaylistClip = clipName;

		public static void PlaySound(string sound) { }
		public static void PlaySoundAndForget(string sound) { }
		public static void PlaySound3DAtTransformAndForget(string sound, Transform at, float volume = 1f, float pitch = 1f) { }
		public static void PlaySound3DAtVector3AndForget(string sound, Vector3 at, float volume = 1f, float pitch = 1f) { }
		public static void PlaySound3DFollowTransformAndForget(string sound, Transform follow, float volume = 1f, float pitch = 1f) { }
		public static void StopAllSoundsOfTransform(Transform at) { }
		public static void PauseEverything() { }
		public static void UnpauseEverything() { }
		public static void StopEverything() { }
	}
}
