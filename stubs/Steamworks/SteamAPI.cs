// Stand-in for Steamworks.NET's SteamAPI, Callback<T> and CallResult<T>: callbacks and call results wait in a queue until RunCallbacks.
using System;
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamAPI
	{
		internal static bool initialized;
		static ulong lastCall;
		static Queue<Action> queue = new Queue<Action>();
		internal static List<object> callbacks = new List<object>();
		internal static Dictionary<ulong, object> calls = new Dictionary<ulong, object>();

		public static bool Init()
		{
			initialized = true;
			return true;
		}

		// Ends the session: pending callbacks, registrations and the local user's stats and boards are dropped.
		public static void Shutdown()
		{
			initialized = false;
			queue.Clear();
			callbacks.Clear();
			calls.Clear();
			SteamUserStats.Clear();
		}

		// Delivers what was queued before this call; what the handlers queue waits for the next call.
		public static void RunCallbacks()
		{
			for (int n = queue.Count; n > 0; n--)
			{
				try { queue.Dequeue()(); }
				catch (Exception e) { UnityEngine.Debug.LogException(e); }
			}
		}

		internal static void Post<T>(T data)
		{
			queue.Enqueue(() => Callback<T>.Dispatch(data));
		}

		internal static SteamAPICall_t PostResult<T>(T data)
		{
			var call = new SteamAPICall_t(++lastCall);
			queue.Enqueue(() => CallResult<T>.Dispatch(call, data));
			return call;
		}
	}

	public class Callback<T>
	{
		Action<T> func;

		public static Callback<T> Create(Action<T> func)
		{
			var cb = new Callback<T> { func = func };
			SteamAPI.callbacks.Add(cb);
			return cb;
		}

		internal static void Dispatch(T data)
		{
			foreach (var o in SteamAPI.callbacks.ToArray())
				if (o is Callback<T> cb)
					cb.func(data);
		}
	}

	public class CallResult<T>
	{
		Action<T, bool> func;
		SteamAPICall_t call;

		public static CallResult<T> Create(Action<T, bool> func)
		{
			return new CallResult<T> { func = func };
		}

		// Waits for the result of one call; a new Set replaces the call waited for.
		public void Set(SteamAPICall_t call)
		{
			SteamAPI.calls.Remove(this.call.m_SteamAPICall);
			this.call = call;
			SteamAPI.calls[call.m_SteamAPICall] = this;
		}

		internal static void Dispatch(SteamAPICall_t call, T data)
		{
			if (!SteamAPI.calls.Remove(call.m_SteamAPICall, out object o)) return;
			var cr = (CallResult<T>)o;
			cr.call = default;
			cr.func(data, false);
		}
	}
}
