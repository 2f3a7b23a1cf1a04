// Stand-in for Unity's Instantiate (not Unity): clones a GameObject tree with its components, copying serialized fields
// and pointing references to objects inside the tree at their clones.
#pragma warning disable SYSLIB0050 // TypeAttributes.Serializable / FieldAttributes.NotSerialized mirror Unity's [Serializable] / [NonSerialized] rules
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly object Skip = new object();
        static readonly Assembly s_stubs = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        public static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? pos, Quaternion? rot)
        {
            if (ReferenceEquals(original, null) || original.m_destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.m_gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (srcGo != null)
            {
                var root = CloneTree(srcGo, map);
                root.m_name = srcGo.m_name + "(Clone)";
                var st = srcGo.m_transform; var rt = root.m_transform;
                rt.m_localScale = st.m_localScale;
                if (pos.HasValue)
                {
                    if (parent != null) Attach(root, parent);
                    rt.position = pos.Value; rt.rotation = rot ?? Quaternion.identity;
                }
                else if (parent != null)
                {
                    rt.m_localPosition = st.m_localPosition; rt.m_localRotation = st.m_localRotation;
                    Attach(root, parent);
                    if (worldSpace) { rt.position = st.position; rt.rotation = st.rotation; }
                }
                else { rt.m_localPosition = st.position; rt.m_localRotation = st.rotation; }
                Engine.OnTreeCreated(root);
                return map[original];
            }
            var clone = CreateInstance(original.GetType());
            map[original] = clone;
            CopyObject(original, clone, map);
            clone.m_name = original.m_name + "(Clone)";
            if (clone is ScriptableObject so) Engine.AwakeAsset(so);
            return clone;
        }

        static void Attach(GameObject root, Transform parent)
        {
            root.m_transform.m_parent = parent;
            parent.m_children.Add(root.m_transform);
            if (parent.m_gameObject.m_isAsset) Engine.MakeAsset(root); else Engine.MoveToScene(root, parent.m_gameObject.m_scene);
        }
        static Object CreateInstance(Type t)
        {
            try { return (Object)Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return (Object)RuntimeHelpers.GetUninitializedObject(t); }
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var all = new List<(Component, Component)>();
            var root = CloneGo(src, null, map, all);
            foreach (var (s, d) in all) CopyObject(s, d, map);
            return root;
        }
        static GameObject CloneGo(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(src.m_name, false, null);
            if (g.m_transform == null || g.m_transform.GetType() != src.m_transform.GetType())
                g.AttachComponent((Component)CreateInstance(src.m_transform.GetType()));
            g.m_activeSelf = src.m_activeSelf; g.tag = src.tag; g.layer = src.layer;
            map[src] = g;
            var st = src.m_transform; var t = g.m_transform;
            map[st] = t;
            pairs.Add((st, t));
            t.m_localPosition = st.m_localPosition; t.m_localRotation = st.m_localRotation; t.m_localScale = st.m_localScale;
            if (parent != null) { t.m_parent = parent; parent.m_children.Add(t); g.m_scene = parent.m_gameObject.m_scene; }
            foreach (var c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var cc = (Component)CreateInstance(c.GetType());
                if (c is Behaviour b) ((Behaviour)cc).m_enabled = b.m_enabled;
                g.AttachComponent(cc);
                map[c] = cc;
                pairs.Add((c, cc));
            }
            foreach (var ch in st.m_children.ToArray()) CloneGo(ch.m_gameObject, t, map, pairs);
            return g;
        }

        static void CopyObject(Object src, Object dst, Dictionary<Object, Object> map)
        {
            try { (src as ISerializationCallbackReceiver)?.OnBeforeSerialize(); } catch (Exception e) { Engine.ReportException(e); }
            CopyFields(src, dst, map, 0);
            try { (dst as ISerializationCallbackReceiver)?.OnAfterDeserialize(); } catch (Exception e) { Engine.ReportException(e); }
        }

        static bool IsCore(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
            || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(object);

        // Game types: fields Unity serializes (public or [SerializeField], not static/readonly/[NonSerialized]).
        // Stand-in types: all their fields (they stand for the engine's own native state).
        static FieldInfo[] FieldsOf(Type type)
        {
            if (s_fields.TryGetValue(type, out var r)) return r;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && !IsCore(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (t.Assembly == s_stubs) { list.Add(f); continue; }
                    if (f.IsInitOnly || ((f.Attributes & FieldAttributes.NotSerialized) != 0)) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!Serializable(f.FieldType)) continue;
                    list.Add(f);
                }
            r = list.ToArray();
            s_fields[type] = r;
            return r;
        }
        static bool Serializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsInterface || t == typeof(object) || t.IsAbstract || t.IsGenericTypeDefinition) return false;
            if (t.IsValueType) return t.Assembly == s_stubs || ((t.Attributes & TypeAttributes.Serializable) != 0);
            return ((t.Attributes & TypeAttributes.Serializable) != 0) && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly;
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in FieldsOf(src.GetType()))
            {
                var v = CopyValue(f.GetValue(src), map, depth, f.DeclaringType.Assembly == s_stubs);
                if (v != Skip) f.SetValue(dst, v);
            }
        }

        // What Unity's serializer gives a new component or asset: serialized strings, arrays, lists and
        // [Serializable] objects of the game's types are empty rather than null.
        internal static void FillSerializedDefaults(object obj, int depth = 0)
        {
            if (obj == null || depth > 7 || obj.GetType().Assembly == s_stubs) return;
            foreach (var f in FieldsOf(obj.GetType()))
            {
                if (f.GetValue(obj) != null || typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                var t = f.FieldType;
                object v = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : null;
                if (v == null && !t.IsValueType)
                    try { v = Activator.CreateInstance(t, true); } catch (MissingMethodException) { v = RuntimeHelpers.GetUninitializedObject(t); }
                if (v == null) continue;
                f.SetValue(obj, v);
                if (!t.IsArray && !(v is IList) && !(v is string)) FillSerializedDefaults(v, depth + 1);
            }
        }

        // Game fields follow Unity's serialization; stand-in fields are copied whole, except helper objects that are
        // neither collections nor [Serializable] (runtime state): those keep what the clone's constructor made.
        static object CopyValue(object v, Dictionary<Object, Object> map, int depth, bool engine)
        {
            // A null field stays null in the clone here. Unity's serializer instead turns null
            // serialized strings, arrays, lists and [Serializable] objects of the game's types
            // into empty values, as FillSerializedDefaults does for new objects.
            if (v == null) return null;
            if (v is Object uo) return map.TryGetValue(uo, out var m) ? m : uo;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (v is Delegate || depth > 10) return Skip;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    var e = CopyValue(a.GetValue(i), map, depth + 1, engine);
                    if (e == Skip) { if (engine) return Skip; e = null; }
                    na.SetValue(e, i);
                }
                return na;
            }
            if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(List<>) || (engine && v is IList)) && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v)
                {
                    var c = CopyValue(e, map, depth + 1, engine);
                    if (c == Skip) { if (engine) return Skip; continue; }
                    nl.Add(c);
                }
                return nl;
            }
            if (engine && v is IDictionary d && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in d)
                {
                    var k = CopyValue(e.Key, map, depth + 1, engine);
                    var c = CopyValue(e.Value, map, depth + 1, engine);
                    if (k == Skip || k == null || c == Skip) return Skip;
                    nd[k] = c;
                }
                return nd;
            }
            if (t.IsValueType)
            {
                if (t.Assembly == s_stubs || t.Assembly == typeof(object).Assembly) return v;
                var box = RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, box, map, depth + 1);
                return box;
            }
            if (((t.Attributes & TypeAttributes.Serializable) != 0) && t.Assembly != typeof(object).Assembly && !(v is IEnumerable))
            {
                object n;
                try { n = Activator.CreateInstance(t, true); } catch (MissingMethodException) { n = RuntimeHelpers.GetUninitializedObject(t); }
                CopyFields(v, n, map, depth + 1);
                return n;
            }
            return Skip;
        }
    }
}
