// Stand-in for Rewired's controllers and maps: they hold what the host gives them.
using System.Collections.Generic;

namespace Rewired
{
	/// <summary>
	/// Rewired also has a Custom controller type, which is absent here.
	/// </summary>
	public enum ControllerType { Keyboard, Mouse, Joystick }
	public enum ControllerElementType { Button, Axis }

	public class Controller
	{
		public ControllerType type;
	}

	public class ActionElementMap
	{
		public int actionId;
		public string elementIdentifierName;
		public ControllerElementType elementType;

		public ActionElementMap(int actionId, string elementIdentifierName, ControllerElementType elementType = ControllerElementType.Button)
		{
			this.actionId = actionId;
			this.elementIdentifierName = elementIdentifierName;
			this.elementType = elementType;
		}
	}

	public class ControllerMap
	{
		public ControllerType controllerType;
		public int controllerId, categoryId;
		public bool enabled = true;
		public readonly List<ActionElementMap> elementMaps = new List<ActionElementMap>();

		public ControllerMap(ControllerType controllerType, int controllerId, int categoryId)
		{
			this.controllerType = controllerType;
			this.controllerId = controllerId;
			this.categoryId = categoryId;
		}

		public ActionElementMap GetFirstButtonMapWithAction(int actionId)
		{
			return elementMaps.Find(m => m.actionId == actionId && m.elementType == ControllerElementType.Button);
		}
	}

	public class ControllerHelper
	{
		public int joystickCount;
		public Controller lastActiveController; // host side
		public readonly MapHelper maps = new MapHelper();

		public Controller GetLastActiveController() => lastActiveController;

		public class MapHelper
		{
			public readonly List<ControllerMap> all = new List<ControllerMap>(); // host side: add maps here

			public ControllerMap GetFirstMapInCategory(ControllerType type, int controllerId, int categoryId)
			{
				return all.Find(m => m.controllerType == type && m.controllerId == controllerId && m.categoryId == categoryId);
			}

			public ActionElementMap GetFirstElementMapWithAction(int actionId, bool skipDisabledMaps)
			{
				foreach (var map in all)
				{
					if (skipDisabledMaps && !map.enabled) continue;
					var found = map.elementMaps.Find(m => m.actionId == actionId);
					if (found != null) return found;
				}
				return null;
			}
		}
	}
}
