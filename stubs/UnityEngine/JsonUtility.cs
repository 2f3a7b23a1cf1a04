// Stand-in for Unity's UnityEngine.JsonUtility (not Unity): System.Text.Json over public and [SerializeField] fields, enums as ints.
#pragma warning disable SYSLIB0050 // TypeAttributes.Serializable / FieldAttributes.NotSerialized mirror Unity's [Serializable] / [NonSerialized] rules
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] Fields(Type type)
        {
            if (s_fields.TryGetValue(type, out var r)) return r;
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(ScriptableObject) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType) chain.Insert(0, t);
            r = chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !((f.Attributes & FieldAttributes.NotSerialized) != 0) && !f.IsInitOnly && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null) && Supported(f.FieldType)).ToArray();
            s_fields[type] = r;
            return r;
        }
        static bool Supported(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Supported(t.GetElementType());
            if (IsList(t)) return Supported(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsInterface || t.IsAbstract || t == typeof(object) || typeof(Delegate).IsAssignableFrom(t) || t.IsGenericTypeDefinition) return false;
            return ((t.Attributes & TypeAttributes.Serializable) != 0) || t.Assembly == typeof(Object).Assembly && t.IsValueType;
        }
        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        // ---- reading ----
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (typeof(Object).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            // Unity's FromJson refuses every UnityEngine.Object type, ScriptableObject included,
            // and points callers to FromJsonOverwrite; this stub instead creates a new
            // ScriptableObject and fills it.
            object target = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : New(type);
            FromJsonOverwrite(json, target, type);
            return target;
        }
        /// <summary>
        /// Unity exposes FromJsonOverwrite(json, objectToOverwrite) publicly; in this stub it is
        /// private and takes the type as well, so code outside this class cannot overwrite an
        /// existing object from JSON.
        /// </summary>
        static void FromJsonOverwrite(string json, object target, Type type)
        {
            if (string.IsNullOrEmpty(json)) return;
            using var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
            ReadObject(doc.RootElement, target, 0);
        }
        static object New(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            try { return Activator.CreateInstance(t, true); } catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }
        static void ReadObject(JsonElement e, object target, int depth)
        {
            var fields = Fields(target.GetType());
            foreach (var p in e.EnumerateObject())
            {
                var f = fields.FirstOrDefault(x => x.Name == p.Name);
                if (f == null) continue;
                try { f.SetValue(target, Read(p.Value, f.FieldType, f.GetValue(target), depth + 1)); }
                catch (Exception ex) when (ex is FormatException || ex is InvalidOperationException || ex is OverflowException) { }
            }
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }
        static object Read(JsonElement e, Type t, object current, int depth)
        {
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.ValueKind == JsonValueKind.Null ? null : e.GetRawText();
            if (t == typeof(bool)) return e.ValueKind == JsonValueKind.True || (e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0);
            if (t.IsEnum)
            {
                if (e.ValueKind == JsonValueKind.String) return Enum.Parse(t, e.GetString(), true);
                return Enum.ToObject(t, e.GetInt64());
            }
            if (t.IsPrimitive || t == typeof(decimal))
            {
                if (t == typeof(char)) return e.ValueKind == JsonValueKind.String ? (e.GetString() + "\0")[0] : (char)e.GetInt32();
                double d = e.ValueKind == JsonValueKind.String ? double.Parse(e.GetString(), CultureInfo.InvariantCulture) : e.GetDouble();
                if (t == typeof(float)) return (float)d;
                if (t == typeof(double)) return d;
                return Convert.ChangeType(Math.Truncate(d), t, CultureInfo.InvariantCulture);
            }
            if (typeof(Object).IsAssignableFrom(t)) return current; // object references cannot come from JSON text
            if (e.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t.IsArray || IsList(t))
            {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
                if (e.ValueKind == JsonValueKind.Array) foreach (var item in e.EnumerateArray()) list.Add(Read(item, et, null, depth + 1));
                if (IsList(t)) return list;
                var arr = Array.CreateInstance(et, list.Count);
                list.CopyTo(arr, 0);
                return arr;
            }
            if (e.ValueKind != JsonValueKind.Object || depth > 10) return current;
            object obj = current ?? New(t);
            ReadObject(e, obj, depth);
            return obj;
        }

        // ---- writing ----
    }
}
