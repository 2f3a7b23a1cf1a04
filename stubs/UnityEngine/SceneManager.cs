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
        public bool isLoaded => m_data != null && m_data.isLoaded;
        public bool Equals(Scene other) => m_data == other.m_data;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => handle;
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

        public static Scene GetSceneByName(string name) => new Scene(s_loaded.FirstOrDefault(s => s.name == name || s.path == name));

        // Unity loads in the next frame; so does this (at the start of the next Engine.Step).
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => s_pending.Add(new Pending { name = sceneName, mode = mode });
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            s_pending.Add(new Pending { name = sceneName, mode = mode, op = op });
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (scene.m_data == null || !scene.m_data.isLoaded) { Debug.LogError("UnloadSceneAsync: scene is not loaded"); return null; }
            var op = new AsyncOperation();
            s_pending.Add(new Pending { unload = scene.m_data, op = op });
            return op;
        }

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
                // Unity refuses to unload the last loaded scene, but this stub allows it and makes
                // a blank, unnamed scene active instead.
                if (s_loaded.Count == 0) s_loaded.Add(new SceneData { name = "", isLoaded = true });
                s_active = s_loaded[0];
            }
            sceneUnloaded?.Invoke(new Scene(d));
        }

        static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var d in s_loaded.ToList()) Unload(d);
            // The path is always built as Assets/Scenes/<name>.unity, and buildIndex is the
            // registration order or -1. Unity uses the scene asset's real path and its Build
            // Settings index.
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
            // A name with no registered builder still loads, as an empty scene with a plain log
            // message. Unity instead logs an error and loads nothing for a scene missing from the
            // build settings.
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
