// Stand-in for Unity's message dispatch (not Unity): finds Awake/Update/... and SendMessage targets by reflection, cached per type.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        public const string Awake = "Awake", Start = "Start", Update = "Update", FixedUpdate = "FixedUpdate", LateUpdate = "LateUpdate",
            OnEnable = "OnEnable", OnDisable = "OnDisable", OnDestroy = "OnDestroy";
        static readonly Dictionary<(Type, string), MethodInfo> s_cache = new Dictionary<(Type, string), MethodInfo>();

        public static MethodInfo Find(Type type, string name)
        {
            if (s_cache.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length == 0 && !mi.IsGenericMethodDefinition && !mi.IsAbstract) { m = mi; break; }
                if (m != null) break;
            }
            s_cache[(type, name)] = m;
            return m;
        }
        public static object Call(Object target, string name)
        {
            var m = Find(target.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null); }
            catch (Exception e) { Engine.ReportException(e); return null; }
        }
    }

    internal static class Messages
    {
        static readonly Dictionary<(Type, string, Type), MethodInfo> s_cache = new Dictionary<(Type, string, Type), MethodInfo>();

        // A method named name taking no argument or one argument that accepts value (any visibility, walking base classes).
        public static MethodInfo FindMethod(Type type, string name, object value)
        {
            var vt = value?.GetType();
            if (s_cache.TryGetValue((type, name, vt), out var found)) return found;
            MethodInfo noArg = null, oneArg = null;
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
                    var ps = mi.GetParameters();
                    if (ps.Length == 0) noArg ??= mi;
                    else if (ps.Length == 1 && oneArg == null && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) oneArg = mi;
                }
            }
            found = value != null ? oneArg ?? noArg : noArg ?? oneArg;
            s_cache[(type, name, vt)] = found;
            return found;
        }
        public static object Invoke(object target, MethodInfo m, object value)
        {
            var args = m.GetParameters().Length == 0 ? null : new[] { value };
            try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e) { Engine.ReportException(e); return null; }
        }
        // Calls name on every MonoBehaviour of go (enabled or not); true if any had it.
        public static bool Send(GameObject go, string name, object value)
        {
            if (go == null || go.m_destroyed || !go.activeInHierarchy) return false;
            bool any = false;
            foreach (var c in go.m_components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.m_destroyed) continue;
                var m = FindMethod(c.GetType(), name, value);
                if (m == null) continue;
                any = true;
                Invoke(c, m, value);
            }
            return any;
        }
    }
}
