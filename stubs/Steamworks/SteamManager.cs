// Stand-in for the SteamManager script of Steamworks.NET: starts the Steam API once and runs its callbacks every frame.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
	public static SteamManager Instance { get; private set; }
	public static bool Initialized { get; private set; }

	void Awake()
	{
		if (Instance != null)
		{
			Destroy(gameObject);
			return;
		}
		Instance = this;
		DontDestroyOnLoad(gameObject);
		Initialized = SteamAPI.Init();
	}

	void Update()
	{
		SteamAPI.RunCallbacks();
	}

	// Ending the API drops the in-memory user data (the reset between tests).
	void OnDestroy()
	{
		if (Instance != this) return;
		Instance = null;
		Initialized = false;
		SteamAPI.Shutdown();
	}
}
