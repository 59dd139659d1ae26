// Stand-in for UnityEngine.SceneManagement: LoadScene takes effect at the end of the current Host frame, as in Unity.
namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public int buildIndex { get; internal set; }
	}

	public static class SceneManager
	{
		internal static int activeIndex;
		internal static int pendingLoad = -1;

		public static Scene GetActiveScene() { return new Scene { buildIndex = activeIndex }; }

		// At the end of the frame: every root object not kept by DontDestroyOnLoad is destroyed, the
		// host's scene builder (Host.sceneBuilder) makes the new scene's objects, and then
		// OnLevelWasLoaded(index) is sent to every active MonoBehaviour.
		public static void LoadScene(int sceneBuildIndex) { pendingLoad = sceneBuildIndex; }
	}
}
