/*
 * Holds one player's identity, chosen ship and pilot, and the scene objects built for them, such
 * as cameras, HUD and trackers. GameManager fills in the scene references when a play scene loads.
 * Score turns the session tracker's totals and choices into list indices, and GetInputMap reads
 * the bound input element name from Rewired.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TALSALIX
{
	[System.Serializable]
	public class Player
	{

		public int id;
		public string name = "Player";
		public PlayerUI ui = new PlayerUI();

		ShipData _shipData;
		public InputTypes inputType;

		//transform/objects/components
		public Transform root;
		public Transform uiRoot;

		//cameras
		public ShipCamera shipCamera;
		public ShipHud hud;
		public CanvasGroup uiGroup;
		public Camera uiCamera;
		public Camera overlayCamera;
		public Canvas canvas;
		public Crosshair crosshair;

		//event references
		public Tracker trackerSession;
		public Tracker trackerLevel;

		//public properties
		public bool ControlsActive { get; set; }
		public int ShipID { get; set; }
		public Ship Ship => Entity.Get(ShipID) as Ship;
		public ShipData ShipData
		{ 
			get => _shipData;
			set
			{
				// A value that converts to false, such as null, is ignored and the previous ship
				// is kept.
				if (!value) return;
				_shipData = value;
			}
		}
		public PilotData PilotData { get; set; }

		public Score Score
		{
			get
			{
				// Without a session tracker there is no score.
				if (!trackerSession) return null;

				GameData gameData = GameManager.Instance.GetGameData;

				Score score = new Score();

				score.data = Mathf.RoundToInt(trackerSession.DataCollected);
				score.mission = trackerSession.Mission;
				// Rounded to the nearest whole number, so 12.6 seconds becomes 13.
				score.time = Mathf.RoundToInt(trackerSession.GameTime);
				// Each choice is stored as its index in the game data lists, or as -1 if it is not
				// in them.
				score.ship = gameData.Ships.GetShips().IndexOf(ShipData);
				score.pilot = gameData.Pilots.GetPilots().IndexOf(PilotData);
				List<WeaponData> wpnCompendium = gameData.PickupLibrary.GetWeapons();
				score.primary = wpnCompendium.IndexOf(trackerSession.Primary);
				score.secondary = wpnCompendium.IndexOf(trackerSession.Secondary);
				return score;
			}
		}

		//methods
		public string GetInputMap(int action)
		{
			// The Rewired player is looked up by id, which is the index assigned in
			// GameManager.AddPlayer.
			Rewired.Player p = Rewired.ReInput.players.GetPlayer(id);
			Rewired.ControllerMap cMap = null;

			if (inputType == InputTypes.MouseKeyboard)
			{
				cMap = p.controllers.maps.GetFirstMapInCategory(Rewired.ControllerType.Keyboard, 0, 0);
			}
			else
			{
				cMap = p.controllers.maps.GetFirstMapInCategory(Rewired.ControllerType.Joystick, 0, 0);
			}

			Rewired.ActionElementMap aMap = cMap.GetFirstButtonMapWithAction(action);
			return aMap.elementIdentifierName;
		}
	}
}
