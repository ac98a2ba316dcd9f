// Stand-in for the Unity engine: scenes, built in code by the host and loaded by index or name.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene : IEquatable<Scene>
	{
		internal int id;
		public int buildIndex => SceneManager.Info(id)?.index ?? -1;
		public string name => SceneManager.Info(id)?.name;
		public bool isLoaded => SceneManager.Info(id)?.loaded ?? false;
		public static bool operator ==(Scene a, Scene b) => a.id == b.id;
		public static bool operator !=(Scene a, Scene b) => a.id != b.id;
		public bool Equals(Scene other) => id == other.id;
		public override bool Equals(object o) => o is Scene s && Equals(s);
		public override int GetHashCode() => id;
	}

	public static class SceneManager
	{
		internal class SceneInfo { public int index; public string name; public bool loaded; }

		static readonly Dictionary<int, (string name, Action build)> registered = new Dictionary<int, (string, Action)>();
		static readonly Dictionary<int, SceneInfo> scenes = new Dictionary<int, SceneInfo>();
		static readonly List<Action> pending = new List<Action>();
		static int nextId, active, building;

		public static event UnityAction<Scene> sceneUnloaded;

		public static void Register(int buildIndex, string name, Action build) => registered[buildIndex] = (name, build);

		internal static bool Building => building != 0;
		internal static SceneInfo Info(int id) => scenes.TryGetValue(id, out var s) ? s : null;
		internal static Scene SceneForNewObjects()
		{
			if (building == 0 && active == 0) active = NewScene(-1, "Untitled", true);
			return new Scene { id = building != 0 ? building : active };
		}
		static int NewScene(int index, string name, bool loaded) { scenes[++nextId] = new SceneInfo { index = index, name = name, loaded = loaded }; return nextId; }

		public static Scene GetActiveScene() { SceneForNewObjects(); return new Scene { id = active }; }

		static int IndexOf(string name)
		{
			foreach (var r in registered) if (r.Value.name == name || r.Value.name.EndsWith("/" + name)) return r.Key;
			Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
			return -1;
		}

		public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
		public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
		public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadScene(IndexOf(sceneName), mode);
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(sceneBuildIndex, mode);
		public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => LoadSceneAsync(IndexOf(sceneName), mode);
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
		{
			if (!registered.ContainsKey(sceneBuildIndex))
			{
				if (sceneBuildIndex >= 0) Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings.");
				return null;
			}
			var op = new AsyncOperation();
			pending.Add(() => { Load(sceneBuildIndex, mode); op.Complete(); });
			return op;
		}

		static void Load(int index, LoadSceneMode mode)
		{
			var (name, build) = registered[index];
			if (mode == LoadSceneMode.Single)
				foreach (var s in scenes.Where(p => p.Value.loaded).Select(p => p.Key).ToList()) Unload(s);
			int id = NewScene(index, name, true);
			int was = building;
			building = id;
			try { build(); }
			finally { building = was; }
			if (mode == LoadSceneMode.Single) { active = id; Time.LevelLoaded(); }
			foreach (var g in Host.Roots().Where(g => g.sceneRef.id == id).ToList()) Host.Activate(g);
		}

		static void Unload(int id)
		{
			foreach (var g in Host.Roots().Where(g => g.sceneRef.id == id && !g.dontDestroy).ToList()) Object.DestroyImmediate(g);
			scenes[id].loaded = false;
			if (active == id) active = scenes.Where(p => p.Value.loaded).Select(p => p.Key).LastOrDefault();
			sceneUnloaded?.Invoke(new Scene { id = id });
		}

		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			if (!scene.isLoaded) return null;
			var op = new AsyncOperation();
			pending.Add(() => { Unload(scene.id); op.Complete(); });
			return op;
		}

		internal static void RunPending()
		{
			var now = pending.ToList();
			pending.Clear();
			foreach (var run in now) run();
		}

		internal static void Reset()
		{
			scenes.Clear(); pending.Clear();
			active = building = 0;
		}
	}
}
