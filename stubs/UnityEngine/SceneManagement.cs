// Stand-in for UnityEngine.SceneManagement and Resources: scenes and prefabs are built by the builders
// that the host registers under their names and paths.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal int index;
		internal string sceneName;

		public string name { get { return sceneName; } }
		public int buildIndex { get { return index; } }
		public bool isLoaded { get { return sceneName != null; } }
		public bool IsValid() { return sceneName != null; }
	}

	public static class SceneManager
	{
		static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
		static Scene active;
		static string pending;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		// The host registers each scene's builder under its name, in build order.
		public static void Register(string name, Action build)
		{
			scenes.Add(new KeyValuePair<string, Action>(name, build));
		}

		public static Scene GetActiveScene() { return active; }

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(int sceneBuildIndex) { LoadScene(scenes[sceneBuildIndex].Key, LoadSceneMode.Single); }

		// As in the engine, the scene changes at the end of the frame.
		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			if (scenes.FindIndex(s => s.Key == sceneName) < 0)
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
				return;
			}
			pending = sceneName;
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			LoadScene(sceneName);
			return new AsyncOperation();
		}

		// Loads the named scene at once: the host's start, and the end of a frame that asked for a scene.
		public static void LoadNow(string sceneName)
		{
			int index = scenes.FindIndex(s => s.Key == sceneName);
			Engine.UnloadScene();
			active = new Scene { index = index, sceneName = sceneName };
			Time.levelLoadTime = Time.time;
			Engine.Build(scenes[index].Value);
			if (sceneLoaded != null)
			{
				sceneLoaded(active, LoadSceneMode.Single);
			}
		}

		internal static void ProcessPendingLoad()
		{
			if (pending != null)
			{
				string name = pending;
				pending = null;
				LoadNow(name);
			}
		}
	}
}

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Func<GameObject>> builders = new Dictionary<string, Func<GameObject>>();
		static readonly Dictionary<string, GameObject> built = new Dictionary<string, GameObject>();

		// The host registers each prefab's builder under its Resources path.
		public static void Register(string path, Func<GameObject> build) { builders[path] = build; }

		public static Object Load(string path)
		{
			GameObject prefab;
			if (!built.TryGetValue(path, out prefab))
			{
				Func<GameObject> build;
				if (!builders.TryGetValue(path, out build))
				{
					return null;
				}
				prefab = Engine.BuildPrefab(build);
				prefab.name = path.Substring(path.LastIndexOf('/') + 1);
				built[path] = prefab;
			}
			return prefab;
		}

		public static T Load<T>(string path) where T : Object
		{
			Object o = Load(path);
			GameObject go = o as GameObject;
			if (go != null && !typeof(GameObject).IsAssignableFrom(typeof(T)))
			{
				return go.GetComponent<T>();
			}
			return o as T;
		}
	}
}
