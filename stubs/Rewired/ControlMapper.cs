// Stand-in for Rewired's ControlMapper screen and its ButtonInfo: opens and closes; remapping needs a device, so a press changes nothing.
using UnityEngine;

namespace Rewired.UI.ControlMapper
{
	public class ControlMapper : MonoBehaviour
	{
		public bool isOpen { get; private set; }

		public void Open() { isOpen = true; }

		public void Close(bool save) { isOpen = false; }

		public void OnButtonActivated(ButtonInfo info) { }
	}

	public class ButtonInfo : MonoBehaviour { }
}
