/*
 * Rebuilds a MasterAudio playlist named Level for each selected level, holding that level's peace
 * and combat clips. It then switches between those clips with five-second crossfades when the
 * level starts and when it is cleared.
 */
using UnityEngine;

using DarkTonic.MasterAudio;

public class MusicController : Singleton<MusicController> 
{
	private MasterAudio.Playlist playlist;
	private AudioClip combat;
	private AudioClip peace;

	public void OnLevelSelected(Level level)
	{
		// Any earlier Level playlist is deleted first, so each selection builds a fresh one.
		if (MasterAudio.GrabPlaylist("Level", false) != null)
		{
			MasterAudio.DeletePlaylist("Level");
		}

		playlist = new MasterAudio.Playlist();
		playlist.playlistName = "Level";
		playlist.crossfadeMode = MasterAudio.Playlist.CrossfadeTimeMode.Override;
		playlist.crossFadeTime = 5;
		playlist.songTransitionType = MasterAudio.SongFadeInPosition.NewClipFromLastKnownPosition;

		MasterAudio.CreatePlaylist(playlist, true);
		MasterAudio.StartPlaylist("Level");

		combat = level.combatMusic.Get();
		peace = level.peaceMusic.Get();

		MasterAudio.AddSongToPlaylist("Level", peace);
		MasterAudio.AddSongToPlaylist("Level", combat);
	}
	
	public void OnLevelStarted()
	{
		MasterAudio.TriggerPlaylistClip(combat.name);
	}
	
	public void OnLevelCleared()
	{
		MasterAudio.TriggerPlaylistClip(peace.name);
	}
}
