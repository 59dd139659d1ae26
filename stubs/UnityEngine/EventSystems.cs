// Stand-in for UnityEngine.EventSystems: the EventSystem with its selection, event data and the handler interfaces.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}

	public class EventSystem : MonoBehaviour
	{
		// current is the last enabled EventSystem.
		static readonly List<EventSystem> enabledSystems = new List<EventSystem>();
		public static EventSystem current { get; private set; }

		public GameObject firstSelectedGameObject;

		GameObject selected;
		bool selecting;

		void OnEnable()
		{
			enabledSystems.Add(this);
			current = this;
		}

		void OnDisable()
		{
			enabledSystems.Remove(this);
			if (current == this)
				current = enabledSystems.Count > 0 ? enabledSystems[enabledSystems.Count - 1] : null;
		}

		// Sends OnDeselect to the old selection's handlers, then OnSelect to the new one's.
		public void SetSelectedGameObject(GameObject go)
		{
			if (selecting)
			{
				Debug.LogError("SetSelectedGameObject(" + go + ") while a selection is being made");
				return;
			}
			if ((object)go == selected)
				return;
			selecting = true;
			BaseEventData data = new BaseEventData(this);
			Send<IDeselectHandler>(selected, h => h.OnDeselect(data));
			selected = go;
			Send<ISelectHandler>(selected, h => h.OnSelect(data));
			selecting = false;
		}

		// Only active and enabled components hear an event; a handler's exception is logged.
		static void Send<T>(GameObject go, Action<T> call)
		{
			if (go == null)
				return;
			foreach (Component c in go.GetComponents<Component>())
			{
				if (!(c is T handler) || (c is Behaviour b && !b.isActiveAndEnabled))
					continue;
				try
				{
					call(handler);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
	}
}
