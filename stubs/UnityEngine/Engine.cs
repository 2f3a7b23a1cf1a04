// Stand-in for Unity's player loop and object registry (not Unity): the frame loop, lifecycle calls, destroys.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> s_assets = new List<Object>();
        static readonly List<Object> s_pendingDestroy = new List<Object>();
        static readonly List<(Object obj, float time)> s_timedDestroy = new List<(Object, float)>();
        static readonly List<MonoBehaviour> s_deferred = new List<MonoBehaviour>();
        static int s_buildDepth;
        static double s_fixedAccum;

        // Exceptions thrown by game callbacks are logged (as Unity does) and counted; set RethrowExceptions to stop on them.
        public static int ExceptionCount { get; private set; }
        public static Exception LastException { get; private set; }
        public static bool RethrowExceptions { get; set; }
        public static bool QuitRequested => Application.s_quitRequested;

        public static void Run(int frames) { for (int i = 0; i < frames && !Application.s_quitRequested; i++) Step(); }

        public static void Step()
        {
            Time.BeginFrame();
            SceneManager.ProcessPending();
            RunStarts();
            s_fixedAccum += Time.s_deltaTime;
            float fdt = Time.fixedDeltaTime;
            while (fdt > 0 && s_fixedAccum >= fdt - 1e-7)
            {
                s_fixedAccum -= fdt;
                Time.s_fixedTime += fdt;
                Time.s_inFixedStep = true;
                try
                {
                    ForEachRunning(Lifecycle.FixedUpdate);
                    try { Physics2D.EngineFixedStep(fdt); } catch (Exception e) { ReportException(e); }
                    Coroutines.RunFixed();
                }
                finally { Time.s_inFixedStep = false; }
            }
            ForEachRunning(Lifecycle.Update);
            float dt = Time.deltaTime;
            foreach (var go in s_objects.ToArray())
            {
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                foreach (var c in go.m_components.ToArray())
                {
                    if (c.m_destroyed || (c is Behaviour b && !b.m_enabled)) continue;
                    try { c.EngineUpdate(dt); } catch (Exception e) { ReportException(e); }
                }
            }
            Coroutines.RunFrame();
            ForEachRunning(Lifecycle.LateUpdate);
            Coroutines.RunEndOfFrame();
            ProcessDestroys();
            StandInInput.EndFrame();
        }

        /// Runs build with Awake/OnEnable held back until it returns (as a scene's objects get their fields before Awake).
        public static void Build(Action build)
        {
            s_buildDepth++;
            try { build(); }
            catch (Exception e) { ReportException(e); }
            finally { s_buildDepth--; }
            if (s_buildDepth == 0) FlushDeferred();
        }

        /// A GameObject that is an asset (a prefab): in no scene, never updated, no Awake; Instantiate makes live copies.
        /// Parent its children to it before adding their components.
        public static GameObject CreatePrefab(string name, params Type[] components)
        {
            var go = new GameObject(name, true, null);
            s_assets.Add(go);
            foreach (var t in components) go.AddComponent(t);
            return go;
        }

        internal static void ReportException(Exception e)
        {
            ExceptionCount++;
            LastException = e;
            Debug.LogException(e);
            if (RethrowExceptions) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw();
        }

        // ---- registry ----
        internal static void Register(GameObject go)
        {
            s_objects.Add(go);
            go.m_scene = SceneManager.TargetScene;
        }
        internal static void RegisterAsset(Object o) { s_assets.Add(o); }
        internal static IEnumerable<GameObject> LiveObjects() { foreach (var g in s_objects.ToArray()) if (!g.m_destroyed) yield return g; }
        internal static void MoveToScene(GameObject go, SceneData scene)
        {
            if (go.m_isAsset) return;
            foreach (var g in go.Walk(true)) g.m_scene = scene;
        }
        internal static void MakeAsset(GameObject go)
        {
            foreach (var g in go.Walk(true).ToList())
            {
                if (g.m_isAsset) continue;
                g.m_isAsset = true;
                g.m_scene = null;
                s_objects.Remove(g);
                s_assets.Add(g);
                foreach (var c in g.m_components) if (c is MonoBehaviour mb) { s_behaviours.Remove(mb); s_deferred.Remove(mb); }
            }
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive, bool includeAssets)
        {
            if (type == null) yield break;
            var gos = includeAssets ? s_objects.Concat(s_assets.OfType<GameObject>()).ToList() : s_objects.ToList();
            if (type == typeof(GameObject) || type == typeof(Object))
                foreach (var g in gos) if (!g.m_destroyed && (includeInactive || g.activeInHierarchy)) yield return g;
            if (type != typeof(GameObject))
            {
                foreach (var g in gos)
                {
                    if (g.m_destroyed || (!includeInactive && !g.activeInHierarchy)) continue;
                    foreach (var c in g.m_components.ToArray()) if (!c.m_destroyed && type.IsInstanceOfType(c)) yield return c;
                }
                foreach (var a in s_assets.ToArray()) if (!(a is GameObject) && !a.m_destroyed && type.IsInstanceOfType(a)) yield return a;
            }
        }

        // ---- lifecycle ----
        internal static void OnComponentAdded(Component c)
        {
            var go = c.m_gameObject;
            if (go.m_isAsset || !(c is MonoBehaviour mb)) return;
            s_behaviours.Add(mb);
            if (s_buildDepth > 0) { s_deferred.Add(mb); return; }
            if (go.activeInHierarchy) AwakeAndEnable(mb);
        }
        // A cloned tree: all fields are set; now register the behaviours and wake them in order.
        internal static void OnTreeCreated(GameObject root)
        {
            if (root.m_isAsset) return;
            var added = new List<MonoBehaviour>();
            foreach (var g in root.Walk(true)) foreach (var c in g.m_components) if (c is MonoBehaviour mb) added.Add(mb);
            s_behaviours.AddRange(added);
            if (s_buildDepth > 0) { s_deferred.AddRange(added); return; }
            foreach (var mb in added) if (!mb.m_destroyed && mb.m_gameObject.activeInHierarchy) AwakeAndEnable(mb);
        }
        static void FlushDeferred()
        {
            var list = s_deferred.ToList();
            s_deferred.Clear();
            foreach (var mb in list) if (!mb.m_destroyed && !mb.m_awoken && mb.m_gameObject.activeInHierarchy) AwakeAndEnable(mb);
        }
        internal static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                Lifecycle.Call(mb, Lifecycle.Awake);
            }
            if (!mb.m_destroyed && mb.m_enabled && mb.m_gameObject.activeInHierarchy) Lifecycle.Call(mb, Lifecycle.OnEnable);
        }
        internal static void AwakeAsset(ScriptableObject so)
        {
            Lifecycle.Call(so, Lifecycle.Awake);
            if (!so.m_destroyed) Lifecycle.Call(so, Lifecycle.OnEnable);
        }
        // go has just become active in the hierarchy.
        internal static void Activate(GameObject go)
        {
            if (go.m_isAsset) return;
            foreach (var g in go.Walk(false).ToList())
                foreach (var c in g.m_components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.m_destroyed || !g.activeInHierarchy) continue;
                    if (!mb.m_awoken) { if (s_buildDepth == 0) AwakeAndEnable(mb); }
                    else if (mb.m_enabled) Lifecycle.Call(mb, Lifecycle.OnEnable);
                }
        }
        // The objects of tree (go.Walk(false), taken before go went inactive) have just become inactive: OnDisable, coroutines stop.
        internal static void Deactivate(List<GameObject> tree)
        {
            foreach (var g in tree)
            {
                if (g.m_isAsset) continue;
                foreach (var c in g.m_components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.m_destroyed || !mb.m_awoken) continue;
                    Coroutines.StopAll(mb);
                    if (mb.m_enabled) Lifecycle.Call(mb, Lifecycle.OnDisable);
                }
            }
        }
        internal static void OnEnabledChanged(Behaviour b, bool value)
        {
            if (!(b is MonoBehaviour mb) || !mb.m_awoken || b.m_gameObject == null || b.m_gameObject.m_isAsset || !b.m_gameObject.activeInHierarchy) return;
            Lifecycle.Call(mb, value ? Lifecycle.OnEnable : Lifecycle.OnDisable);
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 20; pass++)
            {
                bool any = false;
                foreach (var mb in s_behaviours.ToArray())
                {
                    if (mb.m_started || !mb.m_awoken || mb.m_destroyed || !mb.m_enabled || !mb.m_gameObject.activeInHierarchy) continue;
                    mb.m_started = true;
                    any = true;
                    var r = Lifecycle.Call(mb, Lifecycle.Start);
                    if (r is System.Collections.IEnumerator e && !mb.m_destroyed) Coroutines.Start(mb, e, null);
                }
                if (!any) break;
            }
        }
        static void ForEachRunning(string method)
        {
            foreach (var mb in s_behaviours.ToArray())
                if (mb.m_started && !mb.m_destroyed && mb.m_enabled && mb.m_gameObject.activeInHierarchy)
                    Lifecycle.Call(mb, method);
        }

        // ---- destruction ----
        internal static void QueueDestroy(Object obj, float t)
        {
            if (t > 0f) { s_timedDestroy.Add((obj, Time.time + t)); return; }
            if (obj.m_destroyQueued) return;
            obj.m_destroyQueued = true;
            s_pendingDestroy.Add(obj);
        }
        static void ProcessDestroys()
        {
            for (int i = 0; i < s_timedDestroy.Count; i++)
                if (s_timedDestroy[i].time <= Time.time + 1e-6f) { QueueDestroy(s_timedDestroy[i].obj, 0f); s_timedDestroy.RemoveAt(i--); }
            for (int guard = 0; s_pendingDestroy.Count > 0 && guard < 100; guard++)
            {
                var list = s_pendingDestroy.ToList();
                s_pendingDestroy.Clear();
                foreach (var o in list) DestroyNow(o);
            }
        }
        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                // A Transform passed here destroys its whole GameObject; Unity instead refuses to
                // destroy a Transform component, logs an error and leaves the object alone.
                case Transform t: DestroyGameObject(t.m_gameObject); break;
                case Component c:
                    DestroyComponent(c, c.m_gameObject != null && c.m_gameObject.activeInHierarchy);
                    c.m_gameObject?.m_components.Remove(c);
                    break;
                case ScriptableObject so:
                    Lifecycle.Call(so, Lifecycle.OnDisable);
                    Lifecycle.Call(so, Lifecycle.OnDestroy);
                    s_assets.Remove(so);
                    Finish(so);
                    break;
                default: s_assets.Remove(obj); Finish(obj); break;
            }
        }
        static void Finish(Object o) { o.OnEngineDestroy(); o.m_destroyed = true; }
        static void DestroyComponent(Component c, bool active)
        {
            if (c.m_destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (mb.m_awoken && active && mb.m_enabled) Lifecycle.Call(mb, Lifecycle.OnDisable);
                if (mb.m_awoken) Lifecycle.Call(mb, Lifecycle.OnDestroy);
                Coroutines.StopAll(mb);
                s_behaviours.Remove(mb);
                s_deferred.Remove(mb);
            }
            Finish(c);
        }
        static void DestroyGameObject(GameObject go)
        {
            if (go == null || go.m_destroyed) return;
            bool active = go.activeInHierarchy;
            var tree = go.Walk(true).ToList();
            foreach (var g in tree)
            {
                bool gActive = active && g.activeInHierarchy;
                foreach (var c in g.m_components.ToArray()) if (!(c is Transform)) DestroyComponent(c, gActive);
            }
            go.m_transform.m_parent?.m_children.Remove(go.m_transform);
            foreach (var g in tree)
            {
                Finish(g.m_transform);
                Finish(g);
                s_objects.Remove(g);
                s_assets.Remove(g);
            }
        }
        // Scene unload: destroy the roots at once.
        internal static void DestroyScene(SceneData scene)
        {
            foreach (var g in s_objects.Where(g => g.m_scene == scene && g.m_transform.m_parent == null).ToList()) DestroyGameObject(g);
        }

        // Test helper: destroy every object and forget timers, scenes and time (a fresh engine; registered scene builders stay).
        public static void Reset()
        {
            foreach (var g in s_objects.Concat(s_assets.OfType<GameObject>()).Where(g => g.m_transform.m_parent == null).ToList()) DestroyGameObject(g);
            s_objects.Clear(); s_behaviours.Clear(); s_assets.Clear(); s_pendingDestroy.Clear(); s_timedDestroy.Clear(); s_deferred.Clear();
            Coroutines.Clear();
            SceneManager.Reset();
            Time.Reset();
            StandInInput.Reset();
            Application.s_quitRequested = false;
            s_fixedAccum = 0;
        }
    }
}
