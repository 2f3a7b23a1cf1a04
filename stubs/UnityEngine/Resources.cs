// Stand-in for Unity's UnityEngine.Resources and TextAsset (not Unity): reads the "Resources" folder beside the program, by path without extension.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes, string name) { m_bytes = bytes; m_name = name; }
        public string text
        {
            get
            {
                var b = m_bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }
        public override string ToString() => text;
    }

    public static class Resources
    {
        static readonly string[] TextExtensions = { ".json", ".txt", ".bytes", ".xml", ".csv", ".yaml", ".html", ".htm", ".md" };
        static readonly Dictionary<(string, Type), Object> s_cache = new Dictionary<(string, Type), Object>();
        internal static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        // Resolves a directory path segment by segment, ignoring case (Unity's asset paths are case-insensitive).
        static string FindDir(string rel)
        {
            string dir = Root;
            if (!Directory.Exists(dir)) return null;
            foreach (var part in rel.Split('/', '\\'))
            {
                if (part.Length == 0) continue;
                string exact = Path.Combine(dir, part);
                if (Directory.Exists(exact)) { dir = exact; continue; }
                dir = Directory.EnumerateDirectories(dir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase));
                if (dir == null) return null;
            }
            return dir;
        }
        static IEnumerable<string> FindFiles(string path)
        {
            path = (path ?? "").Replace('\\', '/').Trim('/');
            int i = path.LastIndexOf('/');
            string dir = FindDir(i < 0 ? "" : path.Substring(0, i));
            string file = i < 0 ? path : path.Substring(i + 1);
            if (dir == null) return Enumerable.Empty<string>();
            return Directory.EnumerateFiles(dir).Where(f => !f.EndsWith(".meta") && string.Equals(Path.GetFileNameWithoutExtension(f), file, StringComparison.OrdinalIgnoreCase)).OrderBy(f => f, StringComparer.Ordinal);
        }
        static bool IsText(string file) => TextExtensions.Contains(Path.GetExtension(file).ToLowerInvariant());

        static Object LoadFile(string file, Type type)
        {
            if (s_cache.TryGetValue((file, type), out var cached) && Object.IsAlive(cached)) return cached;
            Object result = null;
            string name = Path.GetFileNameWithoutExtension(file);
            // A GameObject or Component type always yields null, so prefabs cannot be loaded here,
            // whereas Unity's Resources.Load returns the prefab or its component.
            if (IsText(file) && type.IsAssignableFrom(typeof(TextAsset))) result = new TextAsset(File.ReadAllBytes(file), name);
            else if (!IsText(file) && typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Object) && type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
                result = Placeholder(type, name);
            if (result != null) s_cache[(file, type)] = result;
            return result;
        }
        // A blank stand-in for an art/audio asset whose file exists (nothing is decoded).
        static Object Placeholder(Type type, string name)
        {
            Object o = null;
            try
            {
                if (type.GetConstructor(Type.EmptyTypes) != null || type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    o = (Object)Activator.CreateInstance(type, true);
                else
                {
                    var ctor = type.GetConstructors().Where(c => c.GetParameters().All(p => p.ParameterType == typeof(int))).OrderBy(c => c.GetParameters().Length).FirstOrDefault();
                    if (ctor != null) o = (Object)ctor.Invoke(ctor.GetParameters().Select(p => (object)1).ToArray());
                }
            }
            catch (Exception) { o = null; }
            if (o != null) o.name = name;
            return o;
        }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type systemTypeInstance)
        {
            foreach (var f in FindFiles(path)) { var o = LoadFile(f, systemTypeInstance ?? typeof(Object)); if (o != null) return o; }
            return null;
        }
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var result = new List<Object>();
            string dir = FindDir((path ?? "").Replace('\\', '/').Trim('/'));
            IEnumerable<string> files = dir != null ? Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta")).OrderBy(f => f, StringComparer.Ordinal) : FindFiles(path);
            foreach (var f in files) { var o = LoadFile(f, systemTypeInstance ?? typeof(Object)); if (o != null) result.Add(o); }
            return result.ToArray();
        }
        /// <summary>
        /// Frees nothing, cached results included, and is already complete on return, unlike Unity,
        /// which unloads unreferenced assets asynchronously over later frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }

        // Every object of the type, inactive ones and assets (prefabs, ScriptableObjects) included.
        public static Object[] FindObjectsOfTypeAll(Type type) => Engine.FindObjects(type, true, true).ToArray();
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Engine.FindObjects(typeof(T), true, true).Cast<T>().ToArray();
    }
}
