// The host's part: what the Unity player does on launch, as a console program. It makes scene
// 0, runs frames at a fixed step and reads typed commands, one a line (README, "The start").
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
	// Frames run after each click, slide or key, so that a menu's 0.125 s open or close tween is over
	// and its labels (one letter a frame) are typed out.
	const float Settle = 0.5f;

	public static int Main(string[] args)
	{
		Debug.onLog = Console.WriteLine;
		Host.sceneBuilder = index => { if (index == 0) Scene0.Build(); };
		Scene0.Build();
		Host.Run(Settle);

		string line;
		while (!Application.quitRequested && (line = Console.ReadLine()) != null)
		{
			if (!Run(line.Trim()))
				break;
		}
		return 0;
	}

	// Runs one command; false ends the program.
	public static bool Run(string line)
	{
		string[] parts = line.Split(' ', 2);
		string arg = parts.Length > 1 ? parts[1].Trim() : "";
		switch (parts[0])
		{
			case "":
				return true;
			case "click":
				Button button = Buttons().FirstOrDefault(b => string.Equals(Label(b), arg, StringComparison.OrdinalIgnoreCase));
				if (button == null)
					Console.WriteLine("no button \"" + arg + "\"");
				else if (!button.IsInteractable())
					Console.WriteLine("\"" + arg + "\" is not interactable");
				else
				{
					// As Unity's event system does, an exception in a click is logged and the program goes on.
					try { button.onClick.Invoke(); }
					catch (Exception e) { Debug.LogException(e); }
				}
				Host.Run(Settle);
				return true;
			case "slide" when arg.Split(' ') is [string number, string text] && int.TryParse(number, out int n)
				&& float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value):
				Slider[] sliders = UnityEngine.Object.FindObjectsOfType<Slider>().Where(s => s.gameObject.activeInHierarchy).ToArray();
				if (n < 1 || n > sliders.Length)
					Console.WriteLine("no slider " + n);
				else if (!sliders[n - 1].IsInteractable())
					Console.WriteLine("slider " + n + " is not interactable");
				else
				{
					// A drag sets the value; the slider's listeners hear of it.
					try { sliders[n - 1].value = value; }
					catch (Exception e) { Debug.LogException(e); }
				}
				Host.Run(Settle);
				return true;
			case "key" when int.TryParse(arg, out int action):
				Rewired.Player player = Rewired.ReInput.players.GetPlayer(0);
				player.SetButton(action, true);
				Host.Frame();
				player.SetButton(action, false);
				Host.Run(Settle);
				return true;
			case "wait" when float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
				Host.Run(seconds);
				return true;
			case "show":
				Console.Write(Show());
				return true;
			case "quit":
				return false;
			default:
				Console.WriteLine("commands: click <button text>, slide <n> <value>, key <action id>, wait <seconds>, show, quit");
				return true;
		}
	}

	// The active labels and buttons of the screen, buttons in brackets.
	public static string Show()
	{
		var text = new StringBuilder();
		foreach (TMP_Text label in UnityEngine.Object.FindObjectsOfType<TMP_Text>())
		{
			if (!label.gameObject.activeInHierarchy || (label.transform.parent && label.transform.parent.GetComponent<Button>()) || label.text.Length == 0)
				continue;
			text.AppendLine(label.text);
		}
		foreach (Button button in Buttons())
			text.AppendLine("[" + Label(button) + "]" + (button.IsInteractable() ? "" : " (not interactable)"));
		return text.ToString();
	}

	static Button[] Buttons()
	{
		return UnityEngine.Object.FindObjectsOfType<Button>().Where(b => b.gameObject.activeInHierarchy).ToArray();
	}

	static string Label(Button button)
	{
		TMP_Text label = button.GetComponentInChildren<TMP_Text>();
		return label ? label.text : button.name;
	}
}
