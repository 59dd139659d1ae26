/*
 * Builds and runs every in-game and main-menu screen as one MonoBehaviour whose behaviour is
 * chosen by a MenuTypes value. The static Create spawns a fresh menu object, destroys the previous
 * one and calls Init, which runs the matching Init* method to lay out labels and HButton widgets.
 * It then scales the menu open. Each HButton carries an integer action id, and OnButtonClicked
 * sends that id to the per-type *Buttons handler, which usually calls Close and then Create for
 * the next screen. Update turns the Rewired cancel input into the current cancelAction, and it
 * finishes a return to the main menu once stat upload is no longer running. Close shrinks the
 * menu, runs the optional onClose callback and destroys the object unless a return to the main
 * menu is pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Rewired;
using Rewired.UI.ControlMapper;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class HMenu : MonoBehaviour
{
	/// <summary>
	/// Selects which Init* builds the screen and which *Buttons handler receives clicks; Perk and
	/// Level have no handler in OnButtonClicked because their widgets report through their own
	/// callbacks.
	/// </summary>
	public enum MenuTypes
	{
		Pause,
		Options,
		Graphics,
		Audio,
		Perk,
		Main,
		Loadout,
		Level,
		Leaderboard,
		SummaryLevel,
		SummarySession,
		Play,
		Stats,
		Shop,
		Controls,
		ControlMapper
	}

	/// <summary>
	/// Objects created outside this menu's hierarchy, such as the black backdrop, which OnDestroy
	/// removes together with the menu.
	/// </summary>
	private List<GameObject> children = new List<GameObject>();

	private CanvasGroup group;
	private RectTransform buttonRoot;
	private HorizontalOrVerticalLayoutGroup buttonLayout;
	private MenuTypes type;

	private Action onClose;

	/// <summary>
	/// Action id fired when the cancel input is pressed; -1 disables cancel, and it stays -1 on
	/// menus whose Init never sets it (Play, Stats, SummaryLevel, ControlMapper, Level, Shop,
	/// Perk).
	/// </summary>
	private int cancelAction = -1;
	private HButton orientationButton;

	private Transform inputRoot;

	private Image background;
	private RectTransform rect;

	EventSystem eventSystem;
	/// <summary>
	/// Remembered so that widgets which steal focus (pilot and ship pickers) can hand selection
	/// back to the menu's main button.
	/// </summary>
	GameObject defaultSelectable;

	/// <summary>
	/// Passed to GameManager.ReturnToMainMenu once returnToMainMenu is set; true requests a restart
	/// instead of a plain exit.
	/// </summary>
	bool restart;
	/// <summary>
	/// While true, Update keeps trying to leave to the main menu, and OnCloseComplete leaves this
	/// object alive instead of destroying it.
	/// </summary>
	bool returnToMainMenu;

	HLabel perkLabel, perkDescription;
	PerkData lastPerk;
	Level lastLevel;
	HMap map;

	/// <summary>
	/// The one live menu; Create destroys whatever this points at before installing the new one.
	/// </summary>
	static HMenu curMenu;
	/// <summary>
	/// Cached main-menu Canvas, looked up once and kept across menus because the field is static.
	/// </summary>
	static Canvas canvas;

	Ship perkShip;
	Pilot perkPilot;
	Level selectedLevel;
	HLabel levelLabel;
	HShip ship;
	HPilot pilot;
	TALSALIX.Player player;

	bool isWaitingForLeaderboard;
	bool canPlayDaily;
	bool canPlayWeekly;

	HButton vSyncButton;
	HButton framerateButton;
	HButton aoButton;
	HButton aaButton;

	ControlMapper controlMapper;

	HLeaderboard leaderboard;

	Shop shop;
	TALSALIX.Player shopPlayer;
	HLabel shopLabel, shopDescription;

	HLabel creditsLabel;
	HLabel creditsValue;

	void Awake()
	{
		eventSystem = EventSystem.current;
	}

	/// <summary>
	/// Each frame, first finishes a pending return to the main menu once SteamStats reports no
	/// upload in progress, then checks the cancel input.
	/// </summary>
	void Update()
	{
		if (returnToMainMenu)
		{
			if (!Singleton<SteamStats>.Instance.IsUploading)
				Singleton<GameManager>.Instance.ReturnToMainMenu(restart);
		}

		// Only the first Rewired player drives menus; action id 33 fires cancelAction, so a menu
		// with cancelAction 0 treats that input exactly like clicking its button 0.
		Rewired.Player player = ReInput.players.GetPlayer(0);

		if (player.GetButtonDown(33) && cancelAction >= 0)
			OnButtonClicked(cancelAction);
	}

	/// <summary>
	/// Sets both the EventSystem's first and current selection so keyboard or gamepad navigation
	/// starts on this button, and records it for later reselection.
	/// </summary>
	void SetDefaultSelectable(GameObject button)
	{
		eventSystem.firstSelectedGameObject = button;
		eventSystem.SetSelectedGameObject(button);

		defaultSelectable = button;
	}

	#region Loadout Menu
	/// <summary>
	/// Loadout screen: pilot and ship pickers for the first player, with Back (0) and Play (1)
	/// placed at fixed positions on the menu itself rather than in the layout root.
	/// </summary>
	void InitLoadout()
	{
		type = MenuTypes.Loadout;
		TALSALIX.Player player = Singleton<GameManager>.Instance.Players[0];

		AddHorizontalLayout();
		SteamHelper.SetSteamStatus("#Status_Loadout");

		HLabel text = HLabel.CreateTitle(transform, HLabel.Alignments.Center);
		text.transform.localPosition = Vector3.up * 96f;
		text.SetText("LOADOUT", 1f);

		pilot = HPilot.Create(player, transform, OnPilotSelected);
		// Offsets are relative to where HPilot.Create placed the widget: 150 units left and 25 up;
		// the ship below goes 150 right and about 33.3 up (50 / 1.5).
		pilot.transform.localPosition += Vector3.left * 50f * 3f + Vector3.up * 50f / 2f;
		ship = HShip.Create(player, transform, OnShipSelected);
		ship.transform.localPosition += Vector3.right * 50f * 3f + Vector3.up * 50f / 1.5f;

		HButton backButton = HButton.Create(transform, 0, Singleton<StringPool>.Instance.Get("UI", "tagButtonBack"), OnButtonClicked);
		backButton.transform.localPosition = new Vector3(-280f, -190f, 0f);

		HButton playButton = HButton.Create(transform, 1, Singleton<StringPool>.Instance.Get("UI", "tagButtonPlay"), OnButtonClicked);
		playButton.transform.localPosition = new Vector3(280f, -190f, 0f);

		cancelAction = 0;
		SetDefaultSelectable(playButton.gameObject);
	}

	/// <summary>
	/// The ship widget is refreshed when the pilot changes, and focus is returned to the Play
	/// button, which the picker may have taken.
	/// </summary>
	void OnPilotSelected()
	{
		if (ship)
			ship.Refresh();

		SetDefaultSelectable(defaultSelectable);
	}

	void OnShipSelected()
	{
		SetDefaultSelectable(defaultSelectable);
	}

	void LoadoutButtons(int action)
	{
		switch (action)
		{
			case 0:
				Close();
				Create(MenuTypes.Main);
				break;
			case 1:
				group.interactable = false;
				Close();
				// The transition is parented to the menu's parent, so it survives this menu being
				// destroyed when the 0.125 s close tween ends; the new game starts only after the
				// 0.5 s fade.
				HTransition.Create(transform.parent, HTransition.Types.FadeIn, 0.5f, OnPlayFadeOutCompleted);

				MasterAudio.PlaySoundAndForget("Teleport Warmup");
				break;
		}
	}

	void OnPlayFadeOutCompleted()
	{
		Singleton<GameManager>.Instance.StartNewGame();
	}
	#endregion

	#region Main Menu
	/// <summary>
	/// Main menu with five vertically stacked buttons: Play (0), Leaderboards (1), Stats (2),
	/// Options (3) and Exit (4).
	/// </summary>
	void InitMainMenu()
	{
		type = MenuTypes.Main;

		HBackground.Create(transform, rect.sizeDelta);

		AddVerticalLayout();

		HLabel text = HLabel.CreateTitle(transform, HLabel.Alignments.Center);
		text.transform.localPosition = Vector3.up * 96f;
		text.SetText("TALSALIX", 1f);

		HButton playButton = HButton.Create(buttonRoot, 0, Singleton<StringPool>.Instance.Get("UI", "tagButtonPlay"), OnButtonClicked);
		HButton lbButton = HButton.Create(buttonRoot, 1, Singleton<StringPool>.Instance.Get("UI", "tagButtonLeaderboards"), OnButtonClicked);
		// Leaderboards can be clicked only when SteamManager has initialized.
		lbButton.SetState(SteamManager.Initialized);
		HButton statsButton = HButton.Create(buttonRoot, 2, Singleton<StringPool>.Instance.Get("UI", "tagButtonStats"), OnButtonClicked);
		HButton optionsButton = HButton.Create(buttonRoot, 3, Singleton<StringPool>.Instance.Get("UI", "tagButtonOptions"), OnButtonClicked);
		HButton exitButton = HButton.Create(buttonRoot, 4, Singleton<StringPool>.Instance.Get("UI", "tagButtonExit"), OnButtonClicked);

		// Cancel maps to Exit, so the cancel input on the main menu quits the application.
		cancelAction = 4;
		SetDefaultSelectable(playButton.gameObject);

		HLabel versionInfo = HLabel.CreateText(transform, "TALSALIX v1.08b", HLabel.Alignments.Center);
		versionInfo.transform.localPosition = new Vector3(0f, -200f, 0f);
	}

	void MainButtons(int action)
	{
		switch (action)
		{
			case 0:
				Close();
				Create(MenuTypes.Play);
				break;
			case 1:
				Close();
				Create(MenuTypes.Leaderboard);
				break;
			case 2:
				Close();
				Create(MenuTypes.Stats);
				break;
			case 3:
				Close();
				Create(MenuTypes.Options);
				break;
			case 4:
				Application.Quit();
				break;
		}
	}
	#endregion

	#region Play Menu
	/// <summary>
	/// Runs as a coroutine because the Daily button's state depends on an asynchronous leaderboard
	/// query; the background and layout appear at once, and the buttons are added after the query
	/// answers.
	/// </summary>
	IEnumerator InitPlayMenu()
	{
		type = MenuTypes.Play;

		HBackground.Create(transform, rect.sizeDelta);

		AddVerticalLayout();

		// Without a Steam connection both canPlayDaily and canPlayWeekly keep their default false,
		// so only Normal and Back are usable.
		if (SteamHelper.IsConnected)
		{
			canPlayWeekly = true;

			isWaitingForLeaderboard = true;
			// Asks whether the player already has an entry on today's daily board, whose name is
			// "D" followed by SteamHelper.Day, and spins one frame at a time until
			// OnPlayerFoundDaily clears the wait flag.
			SteamHelper.IsPlayerOnLeaderboard("D" + SteamHelper.Day, OnPlayerFoundDaily);
			while (isWaitingForLeaderboard)
				yield return null;
		}

		HButton normalButton = HButton.Create(buttonRoot, 0, Singleton<StringPool>.Instance.Get("UI", "tagNormal"), OnButtonClicked);
		HButton dailyButton = HButton.Create(buttonRoot, 1, Singleton<StringPool>.Instance.Get("UI", "tagDaily"), OnButtonClicked);
		dailyButton.SetState(canPlayDaily);
		HButton weeklyButton = HButton.Create(buttonRoot, 2, Singleton<StringPool>.Instance.Get("UI", "tagWeekly"), OnButtonClicked);
		weeklyButton.SetState(canPlayWeekly);
		HButton backButton = HButton.Create(buttonRoot, 3, Singleton<StringPool>.Instance.Get("UI", "tagButtonBack"), OnButtonClicked);
	}

	/// <summary>
	/// A player already on today's daily board may not play the daily again.
	/// </summary>
	void OnPlayerFoundDaily(bool playerFound)
	{
		canPlayDaily = !playerFound;
		isWaitingForLeaderboard = false;
	}

	/// <summary>
	/// Buttons 0 to 2 start a session in Global, Daily or Weekly mode before opening the loadout;
	/// the session must exist before the loadout screen is built.
	/// </summary>
	void PlayButtons(int action)
	{
		switch (action)
		{
			case 0:
				Close();
				Singleton<GameManager>.Instance.StartSession(Session.Modes.Global);
				Create(MenuTypes.Loadout, null);
				break;
			case 1:
				Close();
				Singleton<GameManager>.Instance.StartSession(Session.Modes.Daily);
				Create(MenuTypes.Loadout, null);
				break;
			case 2:
				Close();
				Singleton<GameManager>.Instance.StartSession(Session.Modes.Weekly);
				Create(MenuTypes.Loadout, null);
				break;
			case 3:
				Close();
				Create(MenuTypes.Main);
				break;
		}
	}
	#endregion

	#region Options Menu
	/// <summary>
	/// Options hub with Graphics (0), Audio (1), Controls (2) and Back (3), where cancel maps to
	/// Back.
	/// </summary>
	void InitOptionsMenu()
	{
		type = MenuTypes.Options;

		HBackground.Create(transform, rect.sizeDelta);

		AddVerticalLayout();
		SteamHelper.SetSteamStatus("#Status_Options");

		HLabel text = HLabel.CreateTitle(transform, HLabel.Alignments.Center);
		text.transform.localPosition = Vector3.up * 96f;
		text.SetText("OPTIONS", 1f);

		HButton graphicsButton = HButton.Create(buttonRoot, 0, Singleton<StringPool>.Instance.Get("UI", "tagButtonGraphics"), OnButtonClicked);
		HButton audioButton = HButton.Create(buttonRoot, 1, Singleton<StringPool>.Instance.Get("UI", "tagButtonAudio"), OnButtonClicked);
		HButton controlButton = HButton.Create(buttonRoot, 2, Singleton<StringPool>.Instance.Get("UI", "tagButtonControls"), OnButtonClicked);
		HButton backButton = HButton.Create(buttonRoot, 3, Singleton<StringPool>.Instance.Get("UI", "tagButtonBack"), OnButtonClicked);

		cancelAction = 3;
		SetDefaultSelectable(graphicsButton.gameObject);
	}

	void OptionsButtons(int action)
	{
		switch (action)
		{
			case 0:
				Close();
				Create(MenuTypes.Graphics);
				break;
			case 1:
				Close();
				Create(MenuTypes.Audio);
				break;
			case 2:
				Close();
				Create(MenuTypes.Controls);
				break;
			case 3:
				Close();

				// Options is reachable both from the main menu scene (build index 0) and from
				// pause, so Back returns to whichever of the two applies to the active scene.
				if (SceneManager.GetActiveScene().buildIndex == 0)
					Create(MenuTypes.Main);
				else
					Create(MenuTypes.Pause);
				break;
		}
	}
	#endregion

	#region Graphics Menu
	/// <summary>
	/// Four settings rows, each a caption with a cycling button below it; the row buttons use
	/// action ids 1 to 4 and call GraphicsButtons directly, while Back uses id 0 through
	/// OnButtonClicked.
	/// </summary>
	void InitGraphicsMenu()
	{
		type = MenuTypes.Graphics;

		HBackground.Create(transform, rect.sizeDelta);

		AddVerticalLayout();

		HLabel text = HLabel.CreateTitle(transform, HLabel.Alignments.Center);
		text.transform.localPosition = Vector3.up * 96f;
		text.SetText("GRAPHICS", 1f);

		int numEntries = 4;

		for (int i = 0; i < numEntries; i++)
		{
			string info = string.Empty;

			switch (i)
			{
				case 0:
					info = "Framerate Limit";
					break;
				case 1:
					info = "VSync";
					break;
				case 2:
					info = "Anti-aliasing";
					break;
				case 3:
					info = "Ambient Occlusion";
					break;
			}

			// Rows are spaced 40 units apart and centred on index 2 (4 / 2): i = 0 sits 80 up, 1
			// at 40 up, 2 at 0 and 3 at 40 down.
			Vector3 pos = Vector3.down * 5f * 8f * (i - Mathf.RoundToInt(numEntries / 2));

			HLabel label = HLabel.CreateLabel(transform, info, HLabel.Alignments.Center);
			label.transform.localPosition = pos;

			// Button text starts empty and is filled by the matching Update*ButtonText call just
			// below.
			HButton button = HButton.Create(transform, (i + 1), string.Empty, GraphicsButtons);
			button.transform.localPosition = pos + Vector3.down * 15f;

			switch (i)
			{
				case 0:
					framerateButton = button;
					UpdateFramerateButtonText();
					break;
				case 1:
					vSyncButton = button;
					UpdateVSyncButtonText();
					break;
				case 2:
					aaButton = button;
					UpdateAAButtonText();
					break;
				case 3:
					aoButton = button;
					UpdateAOButtonText();
					break;
			}
		}

		HButton backButton = HButton.Create(buttonRoot, 0, Singleton<StringPool>.Instance.Get("UI", "tagButtonBack"), OnButtonClicked);
		buttonRoot.transform.localPosition = Vector3.down * 96f;
			
		cancelAction = 0;
		SetDefaultSelectable(backButton.gameObject);
	}

	void GraphicsButtons(int action)
	{
		switch (action)
		{
			case 0:
				Close();
				Create(MenuTypes.Options);
				break;
			case 1:
				OnFramerateButtonClicked();
				break;
			case 2:
				OnVSyncButtonClicked();
				break;
			case 3:
				OnAAButtonClicked();
				break;
			case 4:
				OnAOButtonClicked();
				break;
		}
	}

	/// <summary>
	/// Steps the framerate-limit index forward and wraps it to 0 after the last entry; with four
	/// limits, index 3 goes back to 0.
	/// </summary>
	void OnFramerateButtonClicked()
	{
		int setting = Singleton<GameSettings>.Instance.GetSetting(GameSettings.Types.FramerateLimit);

		if (setting < GameSettings.framerateLimits.Count - 1)
			setting++;
		else
			setting = 0;

		Singleton<GameSettings>.Instance.SetSetting(GameSettings.Types.FramerateLimit, setting);
		UpdateFramerateButtonText();
	}

	/// <summary>
	/// Index 0 reads OFF; any other index shows that entry of GameSettings.framerateLimits followed
	/// by " FPS".
	/// </summary>
	void UpdateFramerateButtonText()
	{
		int setting = Singleton<GameSettings>.Instance.GetSetting(GameSettings.Types.FramerateLimit);
		string text = string.Empty;

		if (setting == 0)
			text = "OFF";
		else
			text = GameSettings.framerateLimits[setting].ToString() + " FPS";

		framerateButton.SetText(text);
	}

	/// <summary>
	/// Flips between 0 (OFF) and 1 (ON); any other stored value is reset to 0.
	/// </summary>
	void OnVSyncButtonClicked()
	{
		int setting = Singleton<GameSettings>.Instance.GetSetting(GameSettings.Types.VSync);

		if (setting == 0)
			setting++;
		else
			setting = 0;

		Singleton<GameSettings>.Instance.SetSetting(GameSettings.Types.VSync, setting);
		UpdateVSyncButtonText();
	}

	void UpdateVSyncButtonText()
	{
		int setting = Singleton<GameSettings>.Instance.GetSetting(GameSettings.Types.VSync);
		string text = string.Empty;

		switch (setting)
		{
			case 0:
				text = "OFF";
				break;
			case 1:
				text = "ON";
				break;
		}

		vSyncButton.SetText(text);
	}

	/// <summary>
	/// GameSettings.IncrementSetting does the stepping, and any wrap happens there; the label is
	/// then re-read from the stored value.
	/// </summary>
	void OnAAButtonClicked()
	{
		Singleton<GameSettings>.Instance.IncrementSetting(GameSettings.Types.AAQuality);
		UpdateAAButtonText();
	}

	/// <summary>
	/// Labels only the values 0 to 5; any other value leaves the button text empty.
	/// </summary>
	void UpdateAAButtonText()
	{
		int setting = Singleton<GameSettings>.Instance.GetSetting(GameSettings.Types.AAQuality);
		string text = string.Empty;

		switch (setting)
		{
			case 0:
				text = "OFF";
				break;
			case 1:
				text = "FXAA LOW";
				break;
			case 2:
				text = "FXAA HIGH";
				break;
			case 3:
				text = "SMAA 4X";
				break;
			case 4:
				text = "SMAA 8X";
				break;
			case 5:
				text = "SMAA 16X";
				break;
		}

		aaButton.SetText(text);
	}

	void OnAOButtonClicked()
	{
		Singleton<GameSettings>.Instance.IncrementSetting(GameSettings.Types.AOQuality);
		UpdateAOButtonText();
	}

	/// <summary>
	/// Labels only the values 0 to 3; any other value leaves the button text empty.
	/// </summary>
	void UpdateAOButtonText()
	{
		int setting = Singleton<GameSettings>.Instance.GetSetting(GameSettings.Types.AOQuality);
		string text = string.Empty;

		switch (setting)
		{
			case 0:
				text = "OFF";
				break;
			case 1:
				text = "LOW";
				break;
			case 2:
				text = "MEDIUM";
				break;
			case 3:
				text = "HIGH";
				break;
		}

		aoButton.SetText(text);
	}
	#endregion

	#region Audio Menu
	/// <summary>
	/// Three volume rows, each a label with a 0–100 slider 10 units under it, plus a Back button
	/// (0) that is also the cancel action.
	/// </summary>
	void InitAudioMenu()
	{
		type = MenuTypes.Audio;

		HBackground.Create(transform, rect.sizeDelta);

		AddVerticalLayout();

		HLabel text = HLabel.CreateTitle(transform, HLabel.Alignments.Center);
		text.transform.localPosition = Vector3.up * 96f;
		text.SetText("AUDIO", 1f);

		int numEntries = 3;
		// Row pitch is one and a half slider heights plus 10, and the first row starts at 3 ×
		// pitch − 25; with a slider height of 20 the pitch is 40 and the labels sit at 95, 55 and
		// 15.
		float offset = UIData.sliderSize.y * 1.5f + 10;
		float start = offset * numEntries - 25;

		for (int i = 0; i < numEntries; i++)
		{
			Vector3 pos = Vector3.down * offset * i + Vector3.up * start;
			Vector3 posSlider = pos + Vector3.down * 2 * 5f;
			string info = string.Empty;

			GameSettings.Types setting = GameSettings.Types.MasterVolume;
			Action<int> action = null;

			switch (i)
			{
				case 0:
					info = "Master Volume";
					setting = GameSettings.Types.MasterVolume;
					action = OnMasterVolumeChanged;
					break;
				case 1:
					info = "Game Volume";
					setting = GameSettings.Types.GameVolume;
					action = OnGameVolumeChanged;
					break;
				case 2:
					info = "Music Volume";
					setting = GameSettings.Types.MusicVolume;
					action = OnMusicVolumeChanged;
					break;
			}

			HLabel label = HLabel.CreateLabel(transform, info, HLabel.Alignments.Center);
			label.transform.localPosition = pos;

			HSlider slider = HSlider.Create(transform, UIData.sliderSize, 0, 100, true, action);
			slider.transform.localPosition = posSlider;
			// The slider is initialised from the stored setting; its callback writes every change
			// straight back to GameSettings.
			slider.SetValue(Singleton<GameSettings>.Instance.GetSetting(setting));
		}

		HButton backButton = HButton.Create(buttonRoot, 0, Singleton<StringPool>.Instance.Get("UI", "tagButtonBack"), OnButtonClicked);
		buttonRoot.transform.localPosition = Vector3.down * 96f;

		cancelAction = 0;
		SetDefaultSelectable(backButton.gameObject);
	}

	void OnMasterVolumeChanged(int value)
	{
		Singleton<GameSettings>.Instance.SetSetting(GameSettings.Types.MasterVolume, value);
	}

	void OnGameVolumeChanged(int value)
	{
		Singleton<GameSettings>.Instance.SetSetting(GameSettings.Types.GameVolume, value);
	}

	void OnMusicVolumeChanged(int value)
	{
		Singleton<GameSettings>.Instance.SetSetting(GameSettings.Types.MusicVolume, value);
	}

	void AudioButtons(int action)
	{
		switch (action)
		{
			case 0:
				Close();
				Create(MenuTypes.Options);
				break;
		}
	}
	#endregion

	#region Controls Menu
	/// <summary>
	/// Controls screen: orientation toggle (0), Bindings (1) opening the Rewired ControlMapper, and
	/// Back (2), which is also the cancel action.
	/// </summary>
	void InitControlsMenu()
	{
		type = MenuTypes.Controls;
		player = Singleton<GameManager>.Instance.Players[0];
		HBackground.Create(transform, rect.sizeDelta);

		AddVerticalLayout();

		HLabel text = HLabel.CreateTitle(transform, HLabel.Alignments.Center);
		text.transform.localPosition = Vector3.up * 96f;
		text.SetText("CONTROLS", 1f);

		HLabel orientationLabel = HLabel.CreateLabel(transform, "MOVEMENT ORIENTATION", HLabel.Alignments.Center);
		orientationLabel.transform.localPosition = Vector3.up * 30f;
		orientationButton = HButton.Create(transform, 0, string.Empty, OnButtonClicked);
		orientationButton.transform.localPosition = Vector3.up * 15f;
		UpdateOrientationButton();

		HButton controlsButton = HButton.Create(transform, 1, "BINDINGS", OnButtonClicked);
		controlsButton.transform.localPosition = Vector3.down * 25f;

		HButton backButton = HButton.Create(buttonRoot, 2, Singleton<StringPool>.Instance.Get("UI", "tagButtonBack"), OnButtonClicked);
		buttonRoot.transform.localPosition = Vector3.down * 96f;
			
		cancelAction = 2;
		SetDefaultSelectable(backButton.gameObject);
	}

	void OnOrientationButtonClicked()
	{
		Singleton<GameSettings>.Instance.IncrementSetting(GameSettings.Types.ControlStyle);
		UpdateOrientationButton();
	}

	/// <summary>
	/// Only 0 and 1 have labels; other values leave the button blank.
	/// </summary>
	void UpdateOrientationButton()
	{
		int setting = Singleton<GameSettings>.Instance.GetSetting(GameSettings.Types.ControlStyle);
		string text = string.Empty;

		switch (setting)
		{
			case 0:
				text = "RELATIVE TO CAMERA";
				break;
			case 1:
				text = "RELATIVE TO SHIP";
				break;
		}

		orientationButton.SetText(text);
	}

	void ControlsButtons(int action)
	{
		switch (action)
		{
			case 0:
				OnOrientationButtonClicked();
				break;
			case 1:
				Close();
				Create(MenuTypes.ControlMapper);
				break;
			case 2:
				Close();
				Create(MenuTypes.Options);
				break;
		}
	}
	#endregion

	#region Control Mapper Menu
	/// <summary>
	/// Hosts a Rewired ControlMapper instance with its own Done button hidden, so leaving goes
	/// through this menu's Back button.
	/// </summary>
	void InitControlMapperMenu()
	{
		type = MenuTypes.ControlMapper;

		HLabel label = HLabel.CreateTitle(transform, HLabel.Alignments.Center);
		label.transform.localPosition = Vector3.up * 146f;
		label.SetText("BINDINGS", 1f);

		controlMapper = Instantiate(UIResources.ControlMapper);
		controlMapper.Open();

		// GameObject.Find searches the whole scene by name, so these lookups depend on the
		// ControlMapper prefab's object names.
		GameObject.Find("DoneButton").SetActive(false);

		GameObject.Find("MainPageGroup").transform.localPosition = new Vector3(345f, -191f);
		controlMapper.GetComponentInChildren<ScrollRect>().verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;

		var buttons = controlMapper.GetComponentsInChildren<Button>();

		// Each Rewired button also reports its ButtonInfo to the mapper via OnButtonActivated, so
		// its activation reaches the mapper on every click.
		foreach (var button in buttons)
		{
			var info = button.GetComponent<ButtonInfo>();
			button.onClick.AddListener(delegate { controlMapper.OnButtonActivated(info); });
		}

		HButton backButton = HButton.Create(buttonRoot, 0, Singleton<StringPool>.Instance.Get("UI", "tagButtonBack"), OnButtonClicked);
		buttonRoot.transform.localPosition = Vector3.down * 146f;

		SetDefaultSelectable(backButton.gameObject);
	}

	/// <summary>
	/// Back closes and destroys the mapper instance before opening Controls, since it is not a
	/// child of this menu and would otherwise remain.
	/// </summary>
	void ControlMapperButtons(int action)
	{
		switch (action)
		{
			case 0:
				Close();
				controlMapper.Close(true);
				Destroy(controlMapper.gameObject);
				Create(MenuTypes.Controls);
				break;
		}
	}
	#endregion

	#region Pause Menu
	/// <summary>
	/// Pause screen: Resume (0, also the cancel action), Restart (1), Options (2) and Exit (3); the
	/// game is paused here if it is not already.
	/// </summary>
	void InitPauseMenu()
	{
		if (!GameManager.IsPaused)
			Singleton<GameManager>.Instance.Pause(true);

		HLabel text = HLabel.CreateTitle(transform, HLabel.Alignments.Center);
		text.transform.localPosition = Vector3.up * 96f;
		text.SetText("PAUSED", 1f);

		SteamHelper.SetSteamStatus(Singleton<GameManager>.Instance.Players[0], Composer.Level);

		type = MenuTypes.Pause;

		AddBackground();
		AddSound();
		AddVerticalLayout();

		HButton resumeButton = HButton.Create(buttonRoot, 0, Singleton<StringPool>.Instance.Get("UI", "tagButtonResume"), OnButtonClicked);
		HButton restartButton = HButton.Create(buttonRoot, 1, Singleton<StringPool>.Instance.Get("UI", "tagButtonRestart"), OnButtonClicked);
		HButton optionsButton = HButton.Create(buttonRoot, 2, Singleton<StringPool>.Instance.Get("UI", "tagButtonOptions"), OnButtonClicked);
		HButton exitButton = HButton.Create(buttonRoot, 3, Singleton<StringPool>.Instance.Get("UI", "tagButtonExit"), OnButtonClicked);

		cancelAction = 0;
		SetDefaultSelectable(resumeButton.gameObject);
	}

	/// <summary>
	/// Restart and Exit lock the menu, set the return flags and start a stats upload; Update then
	/// performs the actual return once the upload finishes, and the menu is never closed on this
	/// path.
	/// </summary>
	void PauseButtons(int action)
	{
		switch (action)
		{
			case 0:
				SteamHelper.SetSteamStatus(Singleton<GameManager>.Instance.Players[0], Composer.Level);
				Singleton<GameManager>.Instance.Pause(true);
				Close();
				break;
			case 1:
				group.interactable = false;
				restart = true;
				returnToMainMenu = true;
				Singleton<SteamStats>.Instance.Upload();
				break;
			case 2:
				Close();
				Create(MenuTypes.Options);
				break;
			case 3:
				group.interactable = false;
				restart = false;
				returnToMainMenu = true;
				Singleton<SteamStats>.Instance.Upload();
				break;
		}
	}
	#endregion

	#region Post Game Menu
	/// <summary>
	/// Post-mission summary; Continue (0) closes the menu, so whatever onClose the caller passed to
	/// Create runs after the close tween.
	/// </summary>
	void InitSummaryLevelMenu()
	{
		type = MenuTypes.SummaryLevel;

		HSummary summary = HSummary.Create(Singleton<GameManager>.Instance.Players[0], transform);
		summary.transform.localPosition = Vector3.left * 7.5f;
		summary.DisplayPostLevelStats();

		// Shows the session's LevelCount as the mission number, e.g. "MISSION 3 COMPLETED".
		string levelText = "MISSION " + (Singleton<Composer>.Instance.Session.LevelCount).ToString() + " \nCOMPLETED";

		HLabel text = HLabel.CreateValue(transform, HLabel.Alignments.Center);
		text.SetText(levelText, 1f);
		text.transform.localPosition = Vector3.up * 135f;

		AddHorizontalLayout();

		buttonRoot.localPosition += Vector3.down * 200f;

		HButton continueButton = HButton.Create(buttonRoot, 0, Singleton<StringPool>.Instance.Get("UI", "tagButtonContinue"), OnButtonClicked);
		SetDefaultSelectable(continueButton.gameObject);
	}

	void SummaryLevelButtons(int action)
	{
		switch (action)
		{
			case 0:
				Close();
				group.interactable = false;
				break;
		}
	}

	/// <summary>
	/// End-of-session summary that starts a stats upload as soon as it opens; a missing ship means
	/// the run ended in failure and shows TERMINATED.
	/// </summary>
	void InitSummarySessionMenu()
	{
		type = MenuTypes.SummarySession;

		Singleton<SteamStats>.Instance.Upload();

		HSummary summary = HSummary.Create(Singleton<GameManager>.Instance.Players[0], transform);
		summary.transform.localPosition = Vector3.left * 7.5f;
		summary.DisplayPostGameStats();

		Ship ship = Singleton<GameManager>.Instance.Players[0].Ship;
		string gameMode = (ship == null) ? "TERMINATED" : "SUCCESS";

		HLabel text = HLabel.CreateValue(transform, HLabel.Alignments.Center);
		text.transform.localPosition = Vector3.up * 135f;
		text.SetText(gameMode, 1f);

		AddHorizontalLayout();

		buttonRoot.localPosition += Vector3.down * 200f;
		HButton restartButton = null;

		// Restart is offered only after a failed run outside Daily mode; otherwise only Exit (2)
		// exists and becomes the default selection.
		if (ship == null && Singleton<Composer>.Instance.Session.Mode != Session.Modes.Daily)
			restartButton = HButton.Create(buttonRoot, 1, Singleton<StringPool>.Instance.Get("UI", "tagButtonRestart"), OnButtonClicked);

		HButton exitButton = HButton.Create(buttonRoot, 2, Singleton<StringPool>.Instance.Get("UI", "tagButtonExit"), OnButtonClicked);

		cancelAction = 2;
		SetDefaultSelectable(restartButton ? restartButton.gameObject : exitButton.gameObject);
	}

	/// <summary>
	/// Restart and Exit clear onClose so the caller's callback is skipped, and they set
	/// returnToMainMenu; that flag is set before the close tween finishes, so OnCloseComplete keeps
	/// the object and Update performs the return.
	/// </summary>
	void SummarySessionButtons(int action)
	{
		switch (action)
		{
			case 0:
				Close();
				group.interactable = false;
				break;
			case 1:
				onClose = null;
				Close();

				restart = true;
				returnToMainMenu = true;
				break;
			case 2:
				onClose = null;
				Close();

				group.interactable = false;
				restart = false;
				returnToMainMenu = true;
				break;
		}
	}
	#endregion

	#region Leaderboard Menu
	/// <summary>
	/// Leaderboard screen that shows the "Global" board with a Back button (0), which is also the
	/// cancel action.
	/// </summary>
	void InitLeaderboardMenu()
	{
		type = MenuTypes.Leaderboard;
		AddHorizontalLayout();
		buttonRoot.transform.localPosition = new Vector3(0f, -200f, 0f);

		HLabel text = HLabel.CreateTitle(transform, HLabel.Alignments.Center);
		text.transform.localPosition = Vector3.up * 96f;
		text.SetText("LEADERBOARD", 1f);

		leaderboard = HLeaderboard.Create(transform);
		leaderboard.transform.localPosition = Vector3.down * 15f;
		leaderboard.Display("Global");


		HButton backButton = HButton.Create(buttonRoot, 0, Singleton<StringPool>.Instance.Get("UI", "tagButtonBack"), OnButtonClicked);

		cancelAction = 0;
		SetDefaultSelectable(backButton.gameObject);
	}

	/// <summary>
	/// The leaderboard widget is destroyed explicitly before closing.
	/// </summary>
	void LeaderboardButtons(int action)
	{
		switch (action)
		{
			case 0:
				Destroy(leaderboard.gameObject);
				Close();
				Create(MenuTypes.Main);
				break;
		}
	}
	#endregion

	#region Statistics Menu
	/// <summary>
	/// Player statistics summary with a single Back button (0).
	/// </summary>
	void InitStatsMenu()
	{
		type = MenuTypes.Stats;
		AddHorizontalLayout();
		buttonRoot.transform.localPosition = new Vector3(0f, -200f, 0f);

		HSummary summary = HSummary.Create(Singleton<GameManager>.Instance.Players[0], transform);
		summary.DisplayStats();

		HButton backButton = HButton.Create(buttonRoot, 0, Singleton<StringPool>.Instance.Get("UI", "tagButtonBack"), OnButtonClicked);
	}

	void StatsButtons(int action)
	{
		switch (action)
		{
			case 0:
				Close();
				Create(MenuTypes.Main);
				break;
		}
	}
	#endregion

	#region Level Menu
	/// <summary>
	/// Mission picker: one HLevel per session level option, laid out in a row, with a map preview
	/// and a caption showing the next mission number (LevelCount + 1).
	/// </summary>
	void InitLevelMenu()
	{
		type = MenuTypes.Level;

		AddBackground();
		AddSound();

		AddHorizontalLayout();
		buttonRoot.localPosition = Vector3.down * 200 * 0.25f;

		map = HMap.Create(transform);
		map.transform.localPosition = Vector3.up * 55f;

		List<Level> options = Singleton<Composer>.Instance.Session.GetLevelOptions();

		foreach (Level level in options)
		{
			HLevel.Create(buttonRoot, level, OnLevelMouseover, OnLevelClicked);
		}

		string text = "Select mission " + (Singleton<Composer>.Instance.Session.LevelCount + 1).ToString();

		levelLabel = HLabel.CreateValue(transform, HLabel.Alignments.Center);
		levelLabel.SetText(text, 1f);
		levelLabel.transform.localPosition = Vector3.up * 125f;

		// Focus goes to the first Button under the layout root, inactive ones included, which is
		// the first level option created.
		SetDefaultSelectable(buttonRoot.GetComponentInChildren<Button>(true).gameObject);
	}

	/// <summary>
	/// Skips repeated hover events for the same level; hidden levels show UNKNOWN instead of their
	/// location name.
	/// </summary>
	void OnLevelMouseover(Level level)
	{
		if (level == lastLevel)
			return;

		map.Display(level);
		levelLabel.SetText(level.isHidden ? "UNKNOWN" : level.location.name, 1f);

		lastLevel = level;
	}

	/// <summary>
	/// Replaces any caller-supplied onClose, so the chosen level starts only after the close tween
	/// completes.
	/// </summary>
	void OnLevelClicked(Level level)
	{
		selectedLevel = level;
		onClose = OnLevelClosed;
		Close();
	}

	void OnLevelClosed()
	{
		Singleton<Composer>.Instance.StartLevel(selectedLevel);
	}
	#endregion

	#region Shop Menu
	/// <summary>
	/// Shop built from the game's pickup library for the session's first player; item widgets go
	/// into the layout root, while Continue (0) sits in a separate "Root" object 100 units down.
	/// </summary>
	void InitShopMenu()
	{
		type = MenuTypes.Shop;

		AddBackground();
		AddSound();
		AddHorizontalLayout();

		shopPlayer = Singleton<Composer>.Instance.Session.Players[0];
		shop = new Shop(Singleton<GameManager>.Instance.GetGameData.PickupLibrary, shopPlayer);

		// Runs before the shop labels exist; if the shop has no items it closes the menu straight
		// away.
		RestockShop();

		shopLabel = HLabel.CreateLabel(transform, string.Empty, HLabel.Alignments.Center);
		shopLabel.transform.localPosition = Vector3.up * 60f;

		shopDescription = HLabel.CreateText(transform, string.Empty, HLabel.Alignments.Center);
		shopDescription.transform.localPosition = Vector3.up * 50f;

		// This local shadows the buttonRoot field, so the Continue button stays out of the
		// horizontal layout that holds the shop items.
		Transform buttonRoot = new GameObject("Root").transform;
		buttonRoot.SetParent(transform, false);
		buttonRoot.localPosition += Vector3.down * 200f / 2;
		HButton.Create(buttonRoot, 0, Singleton<StringPool>.Instance.Get("UI", "tagButtonContinue"), OnButtonClicked);
	}

	/// <summary>
	/// Adds the pickup to the first GameManager player's ship, removes the bought item and
	/// refreshes every remaining item.
	/// </summary>
	void OnPickupPurchased(HShopItem i)
	{
		Singleton<GameManager>.Instance.Players[0].Ship.AddPurchase(i.Pickup);

		HShopItem[] shopItems = GetComponentsInChildren<HShopItem>(true);

		foreach (HShopItem item in shopItems)
		{
			if (item == i)
				GameObject.Destroy(item.gameObject);
			else
				item.Refresh();
		}
	}

	/// <summary>
	/// Only the first description entry of the pickup is shown.
	/// </summary>
	void OnShopItemMouseover(HShopItem item)
	{
		shopLabel.SetText(item.Pickup.Name, 1f);
		shopDescription.SetText(item.Pickup.Description[0], 1f);
	}

	/// <summary>
	/// Clears every existing HShopItem under this menu, inactive ones included, and then creates
	/// one per item returned by Shop.GetItems.
	/// </summary>
	void RestockShop()
	{
		HShopItem[] shopItems = GetComponentsInChildren<HShopItem>(true);

		foreach (HShopItem item in shopItems)
			GameObject.Destroy(item.gameObject);

		List<PickupData> items = shop.GetItems();

		if (items.Count == 0)
		{
			Close();
			return;
		}

		foreach (PickupData item in items)
			HShopItem.Create(buttonRoot, item, shopPlayer.Ship, OnPickupPurchased, OnShopItemMouseover);
	}

	void ShopButtons(int action)
	{
		switch (action)
		{
			case 0:
				Close();
				break;
		}
	}
	#endregion

	#region Perk Menu
	/// <summary>
	/// Perk choice for the first player whose pilot has a non-empty LevelBuffer; one HPerk is
	/// created per offered perk.
	/// </summary>
	void InitPerkMenu()
	{
		type = MenuTypes.Perk;

		AddBackground();
		AddSound();

		AddHorizontalLayout();

		foreach (TALSALIX.Player player in Singleton<GameManager>.Instance.Players)
		{
			if (player.Ship.Pilot.LevelBuffer.Count > 0)
			{
				perkShip = player.Ship;
				perkPilot = player.Ship.Pilot;
				break;
			}
		}

		List<PerkData> perkOptions = perkPilot.GetPerks();

		foreach (PerkData p in perkOptions)
			HPerk.Create(buttonRoot, p, OnPerkClicked, OnPerkMouseover);

		SetDefaultSelectable(buttonRoot.GetComponentInChildren<Button>(true).gameObject);

		// Create perk name and description labels
		string format = Singleton<StringPool>.Instance.Get("UI", "tagPerkTip");
		// The label starts with the tagPerkTip string and is replaced by the perk name on first
		// hover.
		perkLabel = HLabel.CreateLabel(transform, format, HLabel.Alignments.Center);
		perkLabel.transform.localPosition = Vector3.up * 60f;
		perkDescription = HLabel.CreateText(transform, string.Empty, HLabel.Alignments.Center);
		perkDescription.transform.localPosition = Vector3.up * 50f;
	}

	/// <summary>
	/// Hands the choice to the pilot, then closes, so any onClose from Create runs afterwards.
	/// </summary>
	void OnPerkClicked(PerkData p)
	{
		perkPilot.OnPerkSelected(p);
		Close();
	}

	/// <summary>
	/// Builds the bonus text against the first LevelBuffer entry and shows only the first bonus
	/// string; if there are none, the previous description stays.
	/// </summary>
	void OnPerkMouseover(PerkData p)
	{
		if (p == lastPerk)
			return;

		perkLabel.SetText(p.GetName(), 1f);

		List<string> bonusStrings = p.GetBonusStrings(perkPilot.LevelBuffer[0]);

		if (bonusStrings.Count > 0)
			perkDescription.SetText(bonusStrings[0], 1f);

		lastPerk = p;
	}
	#endregion

	/// <summary>
	/// Routes a button's action id to the handler for the current menu type; ids mean different
	/// things on each screen.
	/// </summary>
	void OnButtonClicked(int action)
	{
		switch (type)
		{
			case MenuTypes.Pause:
				PauseButtons(action);
				break;
			case MenuTypes.Main:
				MainButtons(action);
				break;
			case MenuTypes.Options:
				OptionsButtons(action);
				break;
			case MenuTypes.Graphics:
				GraphicsButtons(action);
				break;
			case MenuTypes.Audio:
				AudioButtons(action);
				break;
			case MenuTypes.Controls:
				ControlsButtons(action);
				break;
			case MenuTypes.ControlMapper:
				ControlMapperButtons(action);
				break;
			case MenuTypes.Loadout:
				LoadoutButtons(action);
				break;
			case MenuTypes.Leaderboard:
				LeaderboardButtons(action);
				break;
			case MenuTypes.Stats:
				StatsButtons(action);
				break;
			case MenuTypes.SummarySession:
				SummarySessionButtons(action);
				break;
			case MenuTypes.SummaryLevel:
				SummaryLevelButtons(action);
				break;
			case MenuTypes.Play:
				PlayButtons(action);
				break;
			case MenuTypes.Shop:
				ShopButtons(action);
				break;
		}
	}

	#region Default Creation
	/// <summary>
	/// Adds the new menu component before destroying the current one, so curMenu always points at
	/// the newest menu; the old object's Destroy is deferred by Unity until the end of the frame.
	/// </summary>
	public static void Create(MenuTypes type, Action onClose = null)
	{
		HMenu menu = new GameObject("Menu").AddComponent<HMenu>();

		if (curMenu)
			Destroy(curMenu.gameObject);

		curMenu = menu;

		// Parent menu to Canvas or Player's canvas depending on scene (main menu vs ingame)
		if (SceneManager.GetActiveScene().buildIndex == 0)
		{
			if (!canvas)
				canvas = GameObject.FindObjectOfType<Canvas>();

			menu.transform.SetParent(canvas.transform, false);
		}
		else
		{
			menu.transform.SetParent(Singleton<GameManager>.Instance.Players[0].canvas.transform, false);
		}

		// Initialize the window
		menu.Init(type, onClose);
	}

	/// <summary>
	/// Sets up the shared pieces every screen needs (CanvasGroup, an 800×450 RectTransform and an
	/// empty button root), then builds the screen and starts it collapsed to zero height before
	/// tweening it open.
	/// </summary>
	void Init(MenuTypes type, Action onClose)
	{
		this.onClose = onClose;

		group = gameObject.AddComponent<CanvasGroup>();
		rect = gameObject.AddComponent<RectTransform>();
		rect.sizeDelta = new Vector2(800f, 450f);

		buttonRoot = new GameObject("Button Root").AddComponent<RectTransform>();
		buttonRoot.SetParent(transform, false);

		this.type = type;

		switch (type)
		{
			case MenuTypes.Pause:
				InitPauseMenu();
				break;
			case MenuTypes.Perk:
				InitPerkMenu();
				break;
			case MenuTypes.Main:
				InitMainMenu();
				break;
			case MenuTypes.Options:
				InitOptionsMenu();
				break;
			case MenuTypes.Graphics:
				InitGraphicsMenu();
				break;
			case MenuTypes.Audio:
				InitAudioMenu();
				break;
			case MenuTypes.Controls:
				InitControlsMenu();
				break;
			case MenuTypes.ControlMapper:
				InitControlMapperMenu();
				break;
			case MenuTypes.Loadout:
				InitLoadout();
				break;
			case MenuTypes.Level:
				InitLevelMenu();
				break;
			case MenuTypes.Leaderboard:
				InitLeaderboardMenu();
				break;
			case MenuTypes.Stats:
				InitStatsMenu();
				break;
			case MenuTypes.SummarySession:
				InitSummarySessionMenu();
				break;
			case MenuTypes.SummaryLevel:
				InitSummaryLevelMenu();
				break;
			case MenuTypes.Play:
				// Only the Play menu builds asynchronously; Open below runs before its buttons
				// exist.
				StartCoroutine(InitPlayMenu());
				break;
			case MenuTypes.Shop:
				InitShopMenu();
				break;
		}

		// Start closed
		transform.localScale = new Vector3(1, 0, 1);
		// Transition open
		Open();

		UIHelper.ShowCursor();
	}

	/// <summary>
	/// Adds a tinted full-size Image and two scanline overlays to the menu itself.
	/// </summary>
	void AddBackground()
	{
		background = gameObject.AddComponent<Image>();
		background.color = UIResources.MenuBackground.Color;

		background.GetComponent<RectTransform>().anchorMin = Vector2.zero;
		background.GetComponent<RectTransform>().anchorMax = Vector2.one;

		HScanlines.Create(transform, UIData.menuSize, HScanlines.Types.Oneshot);
		HScanlines.Create(transform, UIData.menuSize, HScanlines.Types.Static);

		// With no level loaded, a screen-sized black Image is placed behind the menu as the
		// parent's first child and tracked in children, so it goes away with the menu.
		if (Composer.Level == null)
		{
			Image black = new GameObject("Black").AddComponent<Image>();
			black.transform.SetParent(transform.parent, false);
			black.transform.SetAsFirstSibling();
			black.rectTransform.sizeDelta = new Vector2(Screen.width, Screen.height);
			black.color = Color.black;
			children.Add(black.gameObject);
		}
	}

	/// <summary>
	/// Looping ambience attached to the menu object, so it stops when the menu is destroyed.
	/// </summary>
	void AddSound()
	{
		AudioSource source = gameObject.AddComponent<AudioSource>();
		source.playOnAwake = false;
		source.spatialBlend = 10f;
		source.rolloffMode = AudioRolloffMode.Linear;
		source.clip = UIResources.MenuAmbience;
		source.loop = true;
		source.volume = 0.5f;
		source.Play();
	}

	/// <summary>
	/// Replaces any existing layout group on the button root with a centred vertical stack 20 units
	/// apart, leaving child sizes alone.
	/// </summary>
	void AddVerticalLayout()
	{
		if (buttonLayout)
			Destroy(buttonLayout);
		buttonLayout = buttonRoot.gameObject.AddComponent<VerticalLayoutGroup>();
		buttonLayout.childAlignment = TextAnchor.MiddleCenter;
		buttonLayout.spacing = 20;
		buttonLayout.childControlHeight = false;
		buttonLayout.childControlWidth = false;
		buttonLayout.childForceExpandHeight = false;
		buttonLayout.childForceExpandWidth = false;

		RectTransform rect = buttonLayout.GetComponent<RectTransform>();
		rect.sizeDelta = new Vector2(800, 450);
	}

	/// <summary>
	/// Same as AddVerticalLayout but arranges the children in a row.
	/// </summary>
	void AddHorizontalLayout()
	{
		if (buttonLayout)
			Destroy(buttonLayout);
		buttonLayout = buttonRoot.gameObject.AddComponent<HorizontalLayoutGroup>();
		buttonLayout.childAlignment = TextAnchor.MiddleCenter;
		buttonLayout.spacing = 20;
		buttonLayout.childControlHeight = false;
		buttonLayout.childControlWidth = false;
		buttonLayout.childForceExpandHeight = false;
		buttonLayout.childForceExpandWidth = false;

		RectTransform rect = buttonLayout.GetComponent<RectTransform>();
		rect.sizeDelta = new Vector2(800, 450);
	}

	#region Open
	/// <summary>
	/// Cancels any running tween on this object, then scales to full size over 0.125 s; input is
	/// enabled only when the tween completes.
	/// </summary>
	void Open()
	{
		LeanTween.cancel(gameObject);
		LTDescr tween = LeanTween.scale(gameObject, Vector3.one, 0.125f);
		tween.setEase(LeanTweenType.easeInOutCubic);
		tween.setOnComplete(OnOpenComplete);

		MasterAudio.PlaySound("Menu Open");
	}

	void OnOpenComplete()
	{
		group.interactable = true;
	}
	#endregion

	#region Close
	/// <summary>
	/// Disables input immediately so no further clicks land during the 0.125 s collapse; the
	/// remaining work happens in OnCloseComplete.
	/// </summary>
	void Close()
	{
		LeanTween.cancel(gameObject);
		LTDescr tween = LeanTween.scale(gameObject, new Vector3(1, 0, 1), 0.125f);
		tween.setEase(LeanTweenType.easeInOutCubic);
		tween.setOnComplete(OnCloseComplete);

		group.interactable = false;
		UIHelper.HideCursor();

		MasterAudio.PlaySound("Menu Close");
	}

	/// <summary>
	/// Runs the onClose callback first, then destroys the menu unless a return to the main menu is
	/// pending, in which case Update still needs this object.
	/// </summary>
	void OnCloseComplete()
	{
		if (onClose != null)
			onClose();

		if (!returnToMainMenu)
			Destroy(gameObject);
	}

	void OnDestroy()
	{
		foreach (GameObject obj in children)
			GameObject.Destroy(obj);
	}
	#endregion
	#endregion
}
