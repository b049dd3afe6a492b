// Stand-in for the engine's SceneManager: one scene; LoadScene only records what was asked for.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	public struct Scene
	{
		internal int m_handle;
		internal int m_buildIndex;
		internal string m_name;

		public int handle { get { return m_handle; } }
		public int buildIndex { get { return m_buildIndex; } }
		public string name { get { return m_name; } }
		/// <summary>
		/// Built from the scene name under a fixed folder, unlike Unity, which gives the path of
		/// the scene asset itself.
		/// </summary>
		public string path { get { return m_name == null ? null : "Assets/Scenes/" + m_name + ".unity"; } }
		public bool isLoaded { get { return m_handle != 0; } }
		public int rootCount { get { return GetRootGameObjects().Length; } }

		public bool IsValid() { return m_handle != 0; }

		public GameObject[] GetRootGameObjects()
		{
			System.Collections.Generic.List<GameObject> roots = new System.Collections.Generic.List<GameObject>();
			if (!IsValid()) return roots.ToArray();
			foreach (GameObject go in GameObject.s_all)
				if (!go.m_destroyed && !go.m_isAsset && go.transform.parent == null) roots.Add(go);
			return roots.ToArray();
		}

		public override int GetHashCode() { return m_handle; }
		public override bool Equals(object other) { return other is Scene && ((Scene)other).m_handle == m_handle; }
		public static bool operator ==(Scene a, Scene b) { return a.m_handle == b.m_handle; }
		public static bool operator !=(Scene a, Scene b) { return a.m_handle != b.m_handle; }
	}

	public class SceneManager
	{
		static Scene s_active = new Scene { m_handle = 1, m_buildIndex = 0, m_name = "Main" };

#pragma warning disable CS0067 // a one-scene host loads no scene, so these are never raised
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityAction<Scene> sceneUnloaded;
		public static event UnityAction<Scene, Scene> activeSceneChanged;
#pragma warning restore CS0067

		// The last scene asked for with LoadScene (by index or name), for a host to see.
		public static int lastLoadedBuildIndex { get; private set; } = -1;
		public static string lastLoadedSceneName { get; private set; }

		public static int sceneCount { get { return 1; } }
		/// <summary>
		/// Always 1, unlike Unity, which counts the scenes listed in the build settings.
		/// </summary>
		public static int sceneCountInBuildSettings { get { return 1; } }

		public static Scene GetActiveScene() { return s_active; }

		public static bool SetActiveScene(Scene scene) { return scene == s_active; }

		public static Scene GetSceneAt(int index)
		{
			if (index != 0) throw new ArgumentException("Invalid scene index " + index);
			return s_active;
		}

		public static Scene GetSceneByName(string name) { return name == s_active.name ? s_active : new Scene(); }

		public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }

		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
		{
			lastLoadedBuildIndex = sceneBuildIndex;
			lastLoadedSceneName = null;
		}

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			lastLoadedSceneName = sceneName;
			lastLoadedBuildIndex = -1;
		}

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { LoadScene(sceneBuildIndex); return new AsyncOperation(); }
		public static AsyncOperation LoadSceneAsync(string sceneName) { LoadScene(sceneName); return new AsyncOperation(); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { LoadScene(sceneName, mode); return new AsyncOperation(); }

		internal static void ResetState()
		{
			lastLoadedBuildIndex = -1;
			lastLoadedSceneName = null;
		}
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
}
