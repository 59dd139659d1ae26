/*
 * Runs the game's lifecycle as a singleton. It creates the first player at start, builds a Session
 * when a mode is chosen, and moves between the menu scene (index 0) and the play scene (index 1).
 * Every scene change goes through OnLevelWasLoaded. On the menu scene it either shows the main
 * menu or, when a restart is queued, starts a fresh session. On the play scene it builds each
 * player's ship, cameras and UI before handing the Session to the Composer. Pausing is shared
 * through a static flag that other code reads via IsPaused.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TALSALIX;



public class GameManager : Singleton<GameManager>
{


	//prefabs
	public PlayerPrefabs playerPrefabs;
	public Canvas canvasPrefab;

	[SerializeField] EnemyLibrary enemyLibrary = default;
	[SerializeField] PickupLibrary pickupLibrary = default;
	[SerializeField] LocationPool commonLevels = default;
	[SerializeField] LocationPool eliteLevels = default;
	[SerializeField] EnvironmentPool environmentPool = default;
	[SerializeField] MusicPool commonMusic = default;
	[SerializeField] MusicPool eliteMusic = default;
	[SerializeField] MusicPool ambientMusic = default;
	[SerializeField] PilotPool pilotPool = default;
	[SerializeField] ShipPool shipPool = default;

	public List<GameObject> uiPrefabs = new List<GameObject>();
	GameObject uiRoot;

	//game state variables
	static bool isPaused;
	bool restartQueued;
	List<Player> players = new List<Player>();


	//public properties
	public static bool IsPaused => isPaused;
	/// <summary>
	/// Builds a new GameData from the serialized libraries and pools on every read; Player.Score
	/// and both Session constructions use it.
	/// </summary>
	public GameData GetGameData => new GameData(
			pickupLibrary,
			enemyLibrary,
			commonLevels,
			eliteLevels,
			environmentPool,
			commonMusic,
			eliteMusic,
			ambientMusic,
			pilotPool,
			shipPool);
	Session Session { get; set; }
	public GameObject UIRoot => uiRoot;
	public List<Player> Players => players;


	//unity callbacks
	void Start()
	{
		// Creates the first player, with id 0 and the name Player 1, before the main menu opens.
		AddPlayer();
        if (SteamManager.Initialized)
        {
			print("Steamworks initialized");
        }
        else
        {
			Debug.LogError("Steamworks initialization failed");
        }

        HMenu.Create(HMenu.MenuTypes.Main, null);
	}
	public Player AddPlayer()
	{
		Player a = new Player();
		// Names are 1-based and ids are 0-based: with two players already listed, the new one is
		// Player 3 with id 2. Player.GetInputMap uses the id to look up the player's input.
		a.name = ("Player " + (players.Count + 1));
		a.id = players.Count;

		players.Add(a);
		return a;
	}

	//event/input handling
	public void Pause(bool showMenu = true)
	{
		// Toggles the state: a call while paused unpauses, and any other call pauses.
		if (isPaused)
		{
			UnpauseGame();
		}
		else
		{
			PauseGame(showMenu);
		}
	}
	void PauseGame(bool showMenu)
	{
		// The flag is set at once, whereas unpausing clears it only at the end of the frame.
		isPaused = true;

		LeanTween.pauseAll();
		DarkTonic.MasterAudio.MasterAudio.PauseEverything();
		BlurController.Instance.Fade(0.9f, 4);
	}
	void UnpauseGame()
	{
		DarkTonic.MasterAudio.MasterAudio.UnpauseEverything();
		// Audio resumes immediately, but IsPaused stays true and tweens stay paused until
		// DelayedUnpause runs at the end of the current frame.
		StartCoroutine(DelayedUnpause());

		BlurController.Instance.Fade(0, 4);
	}

	public void StartNewGame()
	{
		// Keeps the manager alive through the scene load, so its Session, players and
		// OnLevelWasLoaded handling carry into the play scene.
		DontDestroyOnLoad(gameObject);
		// Session must already be set, either by StartSession or by the restart path in
		// OnLevelWasLoaded.
		Session.Start();
		LoadBaseLevel();
	}
	public void ReturnToMainMenu(bool restart)
	{
		if (IsPaused)
		{
			UnpauseGame();
		}
		// OnLevelWasLoaded reads this flag once the menu scene has loaded.
		restartQueued = restart;
		UIHelper.ShowCursor();
		// The level's checks stop first: with the ships cleared they would end the run as lost.
		Singleton<Composer>.Instance.enabled = false;
		// Entities, tweens and audio are all cleared before the scene load, so nothing from the
		// run carries into the menu.
		Entity.Clear();
		LeanTween.cancelAll();
		DarkTonic.MasterAudio.MasterAudio.StopEverything();
		LoadMenuLevel();
	}

	public static void Quit()
	{
		Application.Quit();
	}

	IEnumerator DelayedUnpause()
	{
		yield return new WaitForEndOfFrame();
		isPaused = false;
		LeanTween.resumeAll();
	}

	//scene handling
	public void OnLevelWasLoaded(int level)
	{
		// Scene index 0 is the menu loaded by LoadMenuLevel; any other index is treated as a play
		// scene.
		if (level == 0)
		{
			//we're on the menu
			Resources.UnloadUnusedAssets();

			SteamHelper.SetSteamStatus("#Status_MainMenu");


			if (restartQueued)
			{
				// A restart keeps the previous length, mode and player list but takes a fresh
				// GameData, and StartNewGame then loads the play scene straight away.
				Session = new Session(Session.Length, Session.Mode, GetGameData, players);
				StartNewGame();
			}
			else
			{
				HMenu.Create(HMenu.MenuTypes.Main, null);
			}
			GameSettings.ApplyQualitySetting();
		}
		else
		{
			//setup game
			Instantiate(playerPrefabs.eventSystem);

			//create UI camera and player UI
			uiRoot = Instantiate(canvasPrefab).gameObject;
			uiRoot.name = "UI";

			//spawn players
			foreach (Player p in players)
			{
				SetupPlayer(p);
			}

			UIHelper.HideCursor();
			GameSettings.ApplyQualitySetting();
			// Runs last, after every player's ship and tracker exist.
			Composer.Instance.LoadSession(Session);
		}
	}

	public void StartSession(Session.Modes mode)
	{
		// The first argument, 9, sits in the position that the restart path refills from
		// Session.Length.
		Session = new Session(9, mode, GetGameData, players);
	}

	void SetupPlayer(Player player)
	{
		player.root = new GameObject(player.name).transform;

		// Spawns the player's ship at the origin on the player team, coloured from the pilot data.
		Ship s = Ship.Create(
			player.ShipData,
			Vector3.zero,
			Quaternion.identity,
			Composer.PlayerTeam,
			player.PilotData.shipColors,
			null,
			ShipClasses.Ignore);

		s.AddPilot(Pilot.Create(player.PilotData, s));
		s.AddWeapon(player.PilotData.primary);
		s.AddWeapon(player.PilotData.secondary);

		// Only the id is kept; Player.Ship resolves it through Entity.Get on each access.
		player.ShipID = s.ID;


		player.trackerSession = Tracker.Create(s.ID, player, Session, true, true);

		player.ControlsActive = false;

		//input
		GameObject input = Instantiate(playerPrefabs.input);
		input.transform.parent = player.root;
		input.GetComponent<ShipControls>().Init(player);

		//cameras
		GameObject cameras = new GameObject("Cameras");
		cameras.transform.parent = player.root;

		player.shipCamera = Instantiate(playerPrefabs.shipCamera);
		player.shipCamera.transform.parent = cameras.transform;
		player.shipCamera.Init(player);
		player.shipCamera.gameObject.AddComponent<DynamicReverb>();

		player.uiCamera = Instantiate(playerPrefabs.uiCamera);
		player.uiCamera.transform.parent = cameras.transform;
		// Sizes the UI camera's render texture to the current screen resolution.
		player.uiCamera.targetTexture.width = Screen.width;
		player.uiCamera.targetTexture.height = Screen.height;

		player.overlayCamera = Instantiate(playerPrefabs.uiGlowCamera);
		player.overlayCamera.transform.parent = cameras.transform;

		//UI
		player.uiRoot = (new GameObject(player.name+" UI")).transform;
		player.uiRoot.SetParent(uiRoot.transform, false);
		player.uiGroup = player.uiRoot.gameObject.AddComponent<CanvasGroup>();
		player.canvas = uiRoot.GetComponent<Canvas>();
		// The canvas is shared, so each call reassigns its worldCamera to this player's UI camera.
		player.canvas.worldCamera = player.uiCamera;

		player.hud = ShipHud.Create(player.uiGroup.transform, player);
		// Takes the first Crosshair found anywhere under the shared canvas.
		player.crosshair = uiRoot.GetComponentInChildren<Crosshair>();

	}

	void LoadMenuLevel()
	{
		SceneManager.LoadScene(0);
	}
	void LoadBaseLevel()
	{
		SceneManager.LoadScene(1);
	}

	void SwitchToLevel()
	{
		System.GC.Collect();
	}


}
