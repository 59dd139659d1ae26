// Stand-in for UnityEngine.Time: driven by the Host frame loop (fixed steps), not by the wall clock, so runs repeat exactly.
namespace UnityEngine
{
	public static class Time
	{
		internal static double now, fixedNow;
		internal static float frameDelta, unscaledFrameDelta;
		internal static bool inFixedStep;

		public static float timeScale = 1f;
		public static float fixedDeltaTime = 0.02f;

		// Inside FixedUpdate, time and deltaTime give the fixed step's values, as in Unity.
		public static float time { get { return (float)(inFixedStep ? fixedNow : now); } }
		public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta; } }
		public static int frameCount { get; internal set; }

		internal static void Reset()
		{
			now = fixedNow = 0;
			frameDelta = unscaledFrameDelta = 0f;
			inFixedStep = false;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
			frameCount = 0;
		}
	}
}
