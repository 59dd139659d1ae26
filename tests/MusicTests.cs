using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using Xunit;

/// <summary>
/// Music and ambience: MusicController's "Level" playlist as Composer drives it
/// (selected, started, cleared), the camera's DynamicReverb and the level's Soundscape.
/// </summary>
public class MusicTests : GameTest
{
	static MusicPool Pool(params string[] clips)
	{
		var pool = ScriptableObject.CreateInstance<MusicPool>();
		var tracks = new List<AudioClip>();
		foreach (string c in clips) tracks.Add(new AudioClip { name = c });
		Set(pool, "tracks", tracks);
		return MusicPool.Create(pool);
	}

	// Each level gets one fresh "Level" playlist of a peace and a combat song; combat plays when
	// the level starts, peace once it is cleared; the pools give each song once before repeating.
	[Fact]
	public void Each_level_plays_combat_then_peace_from_a_fresh_playlist()
	{
		MusicPool combat = Pool("fight1", "fight2"), peace = Pool("calm");
		var played = new HashSet<string>();
		for (int i = 0; i < 2; i++)
		{
			var level = new Level { combatMusic = combat, peaceMusic = peace };
			MusicController.Instance.OnLevelSelected(level);
			MusicController.Instance.OnLevelStarted();
			Assert.Equal("Level", MasterAudio.CurrentPlaylistName);
			played.Add(MasterAudio.CurrentPlaylistClip);
			var songs = MasterAudio.GrabPlaylist("Level").songs.ConvertAll(c => c.name);
			Assert.Equal(new[] { "calm", MasterAudio.CurrentPlaylistClip }, songs);
			MusicController.Instance.OnLevelCleared();
			Assert.Equal("calm", MasterAudio.CurrentPlaylistClip);
		}
		Assert.Equal(new HashSet<string> { "fight1", "fight2" }, played);
	}

	static AudioReverbZone Zone(string name, int room)
	{
		var zone = new GameObject(name).AddComponent<AudioReverbZone>();
		zone.room = room;
		zone.decayTime = -room / 1000f;
		return zone;
	}

	// A roof over the room: opaque and see-through meshes and a shadow caster, as the room prefab
	// has it.
	static Roof RoofPrefab()
	{
		var go = new GameObject("Roof");
		go.SetActive(false);
		var roof = go.AddComponent<Roof>();
		roof.opaque = new GameObject("Opaque");
		roof.transparent = new GameObject("Transparent");
		roof.transparent.AddComponent<MeshRenderer>().materials = new[] { new Material(Shader.Find("Blank")) };
		roof.shadowcaster = new GameObject("Shadowcaster");
		go.SetActive(true);
		return roof;
	}

	// Under open sky the camera's reverb takes the environment's outdoor preset (every ray runs
	// its full length); once the room's roof is hidden (the player inside), the room's preset.
	[Fact]
	public void The_reverb_takes_the_room_preset_while_a_roof_is_hidden()
	{
		Scene0.Build();
		Host.Frame();
		var gen = new GameObject("EnvironmentGenerator");
		gen.SetActive(false);
		var env = gen.AddComponent<EnvironmentGenerator>();
		env.enabled = false;
		env.wallReverb = Zone("Wall", -100);
		env.enviroReverb = Zone("Enviro", -2000);
		env.roomWallReverb = Zone("Room wall", -300);
		env.roomReverb = Zone("Room", -400);
		gen.SetActive(true);
		var reverb = new GameObject("Ship Camera").AddComponent<DynamicReverb>();
		AudioReverbZone zone = reverb.GetComponent<AudioReverbZone>();
		Roof roof = RoofPrefab();

		Host.Run(0.2f);
		Assert.Equal(-2000, zone.room);
		Assert.Equal(2f, zone.decayTime, 3);

		roof.Hide();
		Host.Run(0.5f);
		Assert.Equal(-400, zone.room);

		roof.Show();
		Host.Run(0.5f);
		Assert.Equal(-2000, zone.room);
	}

	// The level's soundscape stays over the players and, however often its emitter is due, plays
	// its sounds no closer together than their minimum delay.
	[Fact]
	public void The_soundscape_follows_the_players_and_spaces_its_sounds()
	{
		Scene0.Build();
		Host.Frame();
		Ship ship = Content.Flying(Content.PilotType("Ava", Content.Gun(), Content.Gun()));
		ship.transform.position = new Vector3(4, 0, 2);
		var prefab = (Soundscape)Content.Prefab(typeof(Soundscape), "Soundscape");
		prefab.data.Add(new SoundscapeData { spawnFrequency = 1000, minDelay = 0.5f, minSpawnDist = 5, maxSpawnDist = 10, sounds = new List<string> { "Wind" } });
		Soundscape soundscape = Object.Instantiate(prefab);
		soundscape.gameObject.SetActive(true);

		var times = new List<float>();
		for (int i = 0; i < 120; i++)
		{
			Host.Frame();
			float last = soundscape.data[0].lastSpawnTime;
			if (times.Count == 0 || times[times.Count - 1] != last) times.Add(last);
		}
		Assert.Equal(new Vector3(4, 0, 2), soundscape.transform.position);
		Assert.InRange(times.Count, 3, 5);
		for (int i = 1; i < times.Count; i++)
			Assert.True(times[i] - times[i - 1] > 0.5f);
	}
}
