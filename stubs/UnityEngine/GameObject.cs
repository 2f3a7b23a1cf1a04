// Stand-in for Unity's UnityEngine.GameObject (not Unity): components, activation with OnEnable/OnDisable, tags, layers, Find, SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal bool m_isAsset;
        internal SceneData m_scene;
        string m_tag = "Untagged";
        /// <summary>
        /// Unlike Unity, whose setter rejects a layer outside 0 to 31 with a logged error, this
        /// property stores any int.
        /// </summary>
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components) : this(name, false, components) { }
        internal GameObject(string name, bool asset, Type[] components)
        {
            m_name = name ?? "";
            m_isAsset = asset;
            bool rect = components != null && components.Any(t => typeof(Transform).IsAssignableFrom(t));
            if (!rect) AttachTransform(new Transform());
            if (!asset) Engine.Register(this);
            if (components != null) foreach (var t in components.OrderBy(t => typeof(Transform).IsAssignableFrom(t) ? 0 : 1)) AddComponent(t);
        }

        internal void AttachTransform(Transform t)
        {
            t.m_gameObject = this;
            if (m_components.Count > 0 && m_components[0] is Transform) m_components[0] = t; else m_components.Insert(0, t);
            m_transform = t;
        }

        public Transform transform => m_transform;
        public Scene scene => new Scene(m_scene);

        internal bool IsAsset => m_isAsset;

        /// <summary>
        /// Unity throws a UnityException when the tag is not defined in the project; this stub
        /// stores any string, and null or empty becomes "Untagged".
        /// </summary>
        public string tag { get => m_tag; set => m_tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        public bool CompareTag(string tag) => m_tag == tag;

        // ---- activation ----
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy
        {
            get { for (var t = m_transform; t != null; t = t.m_parent) if (!t.m_gameObject.m_activeSelf) return false; return !m_destroyed; }
        }

        public void SetActive(bool value)
        {
            if (m_destroyed || m_activeSelf == value) return;
            bool parentActive = m_transform.m_parent == null || m_transform.m_parent.m_gameObject.activeInHierarchy;
            if (!value)
            {
                var tree = parentActive ? Walk(false).ToList() : null;
                m_activeSelf = false;
                if (tree != null) Engine.Deactivate(tree);
            }
            else
            {
                m_activeSelf = true;
                if (parentActive) Engine.Activate(this);
            }
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: " + componentType + " is not a component type");
                return null;
            }
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && req != componentType && GetComponent(req) == null && !req.IsAbstract) AddComponent(req);
            if (typeof(Transform).IsAssignableFrom(componentType) && m_transform != null && componentType.IsInstanceOfType(m_transform)) return m_transform;
            var c = (Component)Activator.CreateInstance(componentType, true);
            Cloner.FillSerializedDefaults(c);
            AttachComponent(c);
            Engine.OnComponentAdded(c);
            return c;
        }
        internal void AttachComponent(Component c)
        {
            if (c is Transform t)
            {
                var old = m_transform;
                if (old != null) t.CopyFrom(old);
                AttachTransform(t);
                if (old != null) old.m_destroyed = true;
                return;
            }
            c.m_gameObject = this;
            m_components.Add(c);
        }

        public T GetComponent<T>() { foreach (var c in m_components) if (c is T r && !c.m_destroyed) return r; return default; }
        public Component GetComponent(Type type) { foreach (var c in m_components) if (type.IsInstanceOfType(c) && !c.m_destroyed) return c; return null; }
        public T[] GetComponents<T>() => m_components.Where(c => !c.m_destroyed).OfType<T>().ToArray();

        internal IEnumerable<GameObject> Walk(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var ch in m_transform.m_children.ToArray())
                foreach (var g in ch.m_gameObject.Walk(includeInactive)) yield return g;
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) { foreach (var g in Walk(includeInactive)) { var c = g.GetComponent<T>(); if (c != null) return c; } return default; }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Walk(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }

        internal IEnumerable<GameObject> Ancestors(bool includeInactive)
        {
            for (var t = m_transform; t != null; t = t.m_parent)
                if (includeInactive || t.m_gameObject.activeInHierarchy) yield return t.m_gameObject;
        }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) { foreach (var g in Ancestors(includeInactive)) { var c = g.GetComponent<T>(); if (c != null) return c; } return default; }

        // ---- find ----
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains('/'))
            {
                string path = name.TrimStart('/');
                int i = path.IndexOf('/');
                string rootName = i < 0 ? path : path.Substring(0, i);
                foreach (var g in Engine.LiveObjects())
                {
                    if (g.m_transform.m_parent != null || g.m_name != rootName || !g.activeInHierarchy) continue;
                    if (i < 0) return g;
                    var t = g.m_transform.Find(path.Substring(i + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (var g in Engine.LiveObjects()) if (g.m_name == name && g.activeInHierarchy) return g;
            return null;
        }
        /// <summary>
        /// Unity throws a UnityException for a tag that is not defined; here an undefined tag
        /// simply matches nothing, so this gives null and FindGameObjectsWithTag gives an empty
        /// array.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) { foreach (var g in Engine.LiveObjects()) if (g.m_tag == tag && g.activeInHierarchy) return g; return null; }
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.LiveObjects().Where(g => g.m_tag == tag && g.activeInHierarchy).ToArray();

        // ---- messages ----
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Messages.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }
}
