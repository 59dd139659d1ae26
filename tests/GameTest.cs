using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Base of the tests: each starts from an empty world (Host.Reset), with PlayerPrefs in a file of
/// its own and the log collected.
/// </summary>
public abstract class GameTest
{
	protected readonly List<string> log = new List<string>();

	protected GameTest()
	{
		Host.Reset();
		Random.InitState(0);
		// The game keeps times in statics; a new world's clock starts again at 0.
		foreach (string field in new[] { "lastDeathTime", "lastIdleEmoteTime" })
			typeof(Ship).GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0f);
		Steamworks.SteamAPI.Shutdown();
		PlayerPrefs.filePath = Path.GetTempFileName();
		Debug.onLog = log.Add;
	}

	// Sets a serialized field, as the Unity editor or the scene data does.
	protected static void Set(object target, string field, object value)
	{
		FieldInfo info = null;
		for (var type = target.GetType(); info == null && type != null; type = type.BaseType)
			info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		info.SetValue(target, value);
	}

	protected static T Get<T>(object target, string field)
	{
		FieldInfo info = null;
		for (var type = target.GetType(); info == null && type != null; type = type.BaseType)
			info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		return (T)info.GetValue(target);
	}
}
