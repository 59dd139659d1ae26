// Stand-in for UnityEngine.Application: Quit only raises quitRequested, which the host reads.
namespace UnityEngine
{
	public static class Application
	{
		public static bool quitRequested;
		public static int targetFrameRate = -1;

		public static void Quit() { quitRequested = true; }
	}
}
