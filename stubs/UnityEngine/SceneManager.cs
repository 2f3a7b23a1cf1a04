// Stand-in for Unity's UnityEngine.SceneManagement (not Unity): a scene is a named group of root objects made by a registered builder.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneData
    {
        static int s_nextHandle;
        public readonly int handle = ++s_nextHandle;
        public string name = "", path = "";
        public int buildIndex = -1;
        public bool isLoaded;
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData m_data;
        internal Scene(SceneData d) { m_data = d; }
        public int handle => m_data?.handle ?? 0;
        public string name { get => m_data?.name; set { if (m_data != null) m_data.name = value; } }
        public string path => m_data?.path ?? "";
        public int buildIndex => m_data?.buildIndex ?? -1;
        public bool isLoaded => m_data != null && m_data.isLoaded;
        public bool isDirty => false;
        public bool IsValid() => m_data != null;
        public int rootCount => Roots().Count();
        IEnumerable<GameObject> Roots() { var d = m_data; return d == null ? Enumerable.Empty<GameObject>() : Engine.LiveObjects().Where(g => g.m_scene == d && g.m_transform.m_parent == null); }
        public GameObject[] GetRootGameObjects() => Roots().ToArray();
        public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(Roots()); }
        public bool Equals(Scene other) => m_data == other.m_data;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.m_data == b.m_data;
        public static bool operator !=(Scene a, Scene b) => a.m_data != b.m_data;
        public override string ToString() => name ?? "";
    }

    public static class SceneManager
    {
        static readonly List<string> s_buildOrder = new List<string>();
        static readonly Dictionary<string, Action> s_builders = new Dictionary<string, Action>();
        static readonly List<SceneData> s_loaded = new List<SceneData>();
        static SceneData s_active, s_building, s_dontDestroy;
        class Pending { public string name; public SceneData unload; public LoadSceneMode mode; public AsyncOperation op; }
        static readonly List<Pending> s_pending = new List<Pending>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager() { Reset(); }
        internal static void Reset()
        {
            s_loaded.Clear(); s_pending.Clear(); s_building = null;
            s_builders.Clear(); s_buildOrder.Clear();
            s_active = new SceneData { name = "Untitled", isLoaded = true };
            s_loaded.Add(s_active);
            s_dontDestroy = new SceneData { name = "DontDestroyOnLoad", isLoaded = true };
        }

        /// Host/tests: loading sceneName runs build; root objects made while it runs belong to that scene.
        public static void RegisterBuilder(string sceneName, Action build)
        {
            if (!s_builders.ContainsKey(sceneName)) s_buildOrder.Add(sceneName);
            s_builders[sceneName] = build;
        }

        internal static SceneData TargetScene => s_building ?? s_active;
        internal static void MoveToDontDestroy(GameObject root) => Engine.MoveToScene(root, s_dontDestroy);

        public static int sceneCount => s_loaded.Count;
        public static int sceneCountInBuildSettings => s_buildOrder.Count;
        public static Scene GetActiveScene() => new Scene(s_active);
        public static bool SetActiveScene(Scene scene)
        {
            if (scene.m_data == null || !scene.m_data.isLoaded || !s_loaded.Contains(scene.m_data)) return false;
            var old = s_active;
            s_active = scene.m_data;
            if (old != s_active) activeSceneChanged?.Invoke(new Scene(old), scene);
            return true;
        }
        public static Scene GetSceneAt(int index) => new Scene(s_loaded[index]);
        public static Scene GetSceneByName(string name) => new Scene(s_loaded.FirstOrDefault(s => s.name == name || s.path == name));
        public static Scene GetSceneByPath(string path) => GetSceneByName(path);
        public static Scene GetSceneByBuildIndex(int buildIndex) => new Scene(s_loaded.FirstOrDefault(s => s.buildIndex == buildIndex));
        public static Scene CreateScene(string sceneName)
        {
            var d = new SceneData { name = sceneName, isLoaded = true };
            s_loaded.Add(d);
            return new Scene(d);
        }
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go != null && scene.m_data != null && go.transform.parent == null) Engine.MoveToScene(go, scene.m_data);
        }

        static string NameOf(int buildIndex) => buildIndex >= 0 && buildIndex < s_buildOrder.Count ? s_buildOrder[buildIndex] : "#" + buildIndex;

        // Unity loads in the next frame; so does this (at the start of the next Engine.Step).
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(NameOf(sceneBuildIndex), mode);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => s_pending.Add(new Pending { name = sceneName, mode = mode });
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(NameOf(sceneBuildIndex), mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            s_pending.Add(new Pending { name = sceneName, mode = mode, op = op });
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (scene.m_data == null || !scene.m_data.isLoaded) { Debug.LogError("UnloadSceneAsync: scene is not loaded"); return null; }
            var op = new AsyncOperation();
            s_pending.Add(new Pending { unload = scene.m_data, op = op });
            return op;
        }
        [Obsolete] public static bool UnloadScene(string sceneName) { var s = GetSceneByName(sceneName); if (!s.IsValid()) return false; Unload(s.m_data); return true; }

        internal static void ProcessPending()
        {
            foreach (var p in s_pending.ToList())
            {
                if (p.op != null && p.unload == null && !p.op.allowSceneActivation) { p.op.SetProgress(0.9f); continue; }
                s_pending.Remove(p);
                if (p.unload != null) Unload(p.unload); else Load(p.name, p.mode);
                p.op?.Complete();
            }
        }

        static void Unload(SceneData d)
        {
            if (!s_loaded.Contains(d)) return;
            Engine.DestroyScene(d);
            d.isLoaded = false;
            s_loaded.Remove(d);
            if (s_active == d)
            {
                if (s_loaded.Count == 0) s_loaded.Add(new SceneData { name = "", isLoaded = true });
                s_active = s_loaded[0];
            }
            sceneUnloaded?.Invoke(new Scene(d));
        }

        static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var d in s_loaded.ToList()) Unload(d);
            var scene = new SceneData { name = name ?? "", path = "Assets/Scenes/" + name + ".unity", buildIndex = s_buildOrder.IndexOf(name) };
            s_loaded.Add(scene);
            if (mode == LoadSceneMode.Single)
            {
                s_loaded.RemoveAll(s => s != scene && s.name == "" && !Engine.LiveObjects().Any(g => g.m_scene == s));
                var old = s_active;
                s_active = scene;
                Time.MarkLevelLoad();
                activeSceneChanged?.Invoke(new Scene(old), new Scene(scene));
            }
            if (s_builders.TryGetValue(name ?? "", out var build))
            {
                var prev = s_building;
                s_building = scene;
                try { Engine.Build(build); }
                finally { s_building = prev; }
            }
            else Debug.Log("Scene '" + name + "' has no builder: loaded as an empty scene.");
            scene.isLoaded = true;
            try { sceneLoaded?.Invoke(new Scene(scene), mode); }
            catch (Exception e) { Engine.ReportException(e); }
        }
    }
}
