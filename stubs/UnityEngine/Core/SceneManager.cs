// Stand-in for the Unity engine: SceneManagement. Scenes are names only; a load makes the name active and
// destroys, at the end of that frame, every root object not kept by DontDestroyOnLoad.
using StandIn;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal string sceneName;

		public bool isDone { get; internal set; }
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		static string activeScene = "";
		static AsyncOperation pending;

		public static Scene GetActiveScene()
		{
			return new Scene { name = activeScene };
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			pending = new AsyncOperation { sceneName = sceneName };
			return pending;
		}

		internal static void Reset()
		{
			activeScene = "";
			pending = null;
		}

		internal static void EndOfFrame()
		{
			if (pending == null)
				return;
			AsyncOperation op = pending;
			pending = null;
			foreach (GameObject go in Engine.Roots())
				if (!go.dontDestroyOnLoad)
					Object.DestroyImmediate(go);
			activeScene = op.sceneName;
			op.isDone = true;
		}
	}
}
