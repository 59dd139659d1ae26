// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent, which call their listeners in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	// Listeners are added at run time and not serialized, so Instantiate gives a clone none of them.
	public class UnityEvent
	{
		[NonSerialized]
		List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			listeners.Add(call);
		}

		// A copy is walked, so a listener may add or remove listeners while it runs.
		public void Invoke()
		{
			foreach (var call in listeners.ToArray())
				call();
		}
	}

	public class UnityEvent<T0>
	{
		[NonSerialized]
		List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call)
		{
			listeners.Add(call);
		}

		public void Invoke(T0 arg0)
		{
			foreach (var call in listeners.ToArray())
				call(arg0);
		}
	}
}
