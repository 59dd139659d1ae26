// Stand-in for Rewired's ReInput and Player: buttons and axes read what the host sets; no input device is read.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	public static class ReInput
	{
		public static readonly PlayerHelper players = new PlayerHelper();

		public class PlayerHelper
		{
			readonly List<Player> list = new List<Player>();

			public Player GetPlayer(int id)
			{
				while (list.Count <= id) list.Add(new Player(list.Count));
				return list[id];
			}
		}
	}

	public class Player
	{
		class Button
		{
			public bool held;
			public int pressFrame = -1; // frame in which the press is seen
		}

		public readonly int id;
		public readonly ControllerHelper controllers = new ControllerHelper();
		readonly Dictionary<int, Button> buttons = new Dictionary<int, Button>();
		readonly Dictionary<int, float> axes = new Dictionary<int, float>();

		public Player(int id) { this.id = id; }

		// Host side: a press reads as GetButtonDown during the next frame only.
		public void SetButton(int actionId, bool down)
		{
			if (!buttons.TryGetValue(actionId, out Button b)) buttons[actionId] = b = new Button();
			if (down && !b.held) b.pressFrame = Time.frameCount + 1;
			// A release after the press was seen ends it, so a later frame of that number (after Host.Reset) reads no press.
			if (!down && b.pressFrame <= Time.frameCount) b.pressFrame = -1;
			b.held = down;
		}

		public void SetAxis(int actionId, float value) { axes[actionId] = value; }

		public bool GetButton(int actionId) => buttons.TryGetValue(actionId, out Button b) && b.held;
		public bool GetButtonDown(int actionId) => buttons.TryGetValue(actionId, out Button b) && b.pressFrame == Time.frameCount;
		public float GetAxis(int actionId) => axes.TryGetValue(actionId, out float v) ? v : 0f;
		// The host sets axes by id only, so a named axis reads 0.
		public float GetAxis(string actionName) => 0f;
	}
}
