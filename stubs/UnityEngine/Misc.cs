// Stand-in for misc UnityEngine services: TextAsset, Animator (triggers dropped), Input (values the host sets), Gizmos (dropped), Resources, Analytics (events dropped).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { None = 0, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325 }

	public class TextAsset : Object
	{
		public string text;

		public TextAsset(string text) { this.text = text; }
	}

	// The host part sets mousePosition and the held keys.
	public static class Input
	{
		public static Vector3 mousePosition;
		public static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();

		public static bool GetKey(KeyCode key) { return keysHeld.Contains(key); }
	}

	public class Animator : Behaviour
	{
		public void SetTrigger(string name) { }
	}

	public static class Gizmos
	{
		public static Color color;
		public static Matrix4x4 matrix;

		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawRay(Vector3 from, Vector3 direction) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawIcon(Vector3 center, string name) { }
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale) { }
		public static void DrawWireMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale) { }
	}

	// Completes at once.
	public class AsyncOperation
	{
		public bool isDone { get { return true; } }
	}

	public static class Resources
	{
		/// <summary>
		/// Unlike Unity, nothing is unloaded; the returned operation only reports that it is done.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}
}

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

	public static class AnalyticsEvent
	{
		/// <summary>
		/// Each event returns Ok whatever its name or data, without the limits on which Unity
		/// returns errors such as TooManyItems.
		/// </summary>
		public static AnalyticsResult Custom(string customEventName, IDictionary<string, object> eventData = null) { return AnalyticsResult.Ok; }
		public static AnalyticsResult LevelStart(int levelIndex, IDictionary<string, object> eventData = null) { return AnalyticsResult.Ok; }
		public static AnalyticsResult LevelComplete(int levelIndex, IDictionary<string, object> eventData = null) { return AnalyticsResult.Ok; }
		public static AnalyticsResult LevelFail(int levelIndex, IDictionary<string, object> eventData = null) { return AnalyticsResult.Ok; }
	}
}
