// Stand-in for Easy Save 2's ES2, ES2Reader and ES2Writer (not Easy Save): typed values, in order and by tag, in files of its own binary format.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class ES2
{
    /// <summary>
    /// A path with a ?tag= part is taken as a file name here, whereas Easy Save 2 checks for that
    /// tag inside the file.
    /// </summary>
    public static bool Exists(string path) => File.Exists(ES2File.FullPath(path));

    public static void Delete(string path)
    {
        string full = ES2File.FullPath(path);
        if (File.Exists(full)) File.Delete(full);
    }
}

public class ES2Writer : IDisposable
{
    readonly string fullPath;
    readonly List<ES2File.Record> records = new List<ES2File.Record>();

    ES2Writer(string path) { fullPath = ES2File.FullPath(path); }

    public static ES2Writer Create(string path) => new ES2Writer(path);

    public void Write<T>(T param) => records.Add(new ES2File.Record(null, param));

    // A tag written again in the same file replaces the earlier value.
    public void Write<T>(T param, string tag)
    {
        records.RemoveAll(r => r.Tag == tag);
        records.Add(new ES2File.Record(tag, param));
    }

    // Writes the file anew with every value written so far.
    public void Save() => Save(true);
    /// <summary>
    /// checkForOverwrite is ignored and the whole file is replaced, whereas Easy Save 2 keeps the
    /// file's other tags.
    /// </summary>
    public void Save(bool checkForOverwrite) => ES2File.WriteFile(fullPath, records);

    public void Dispose() { }
}

public class ES2Reader : IDisposable
{
    readonly List<ES2File.Record> records;
    int position;

    ES2Reader(string path)
    {
        string full = ES2File.FullPath(path);
        if (!File.Exists(full)) throw new FileNotFoundException("ES2: no file at " + full, full);
        records = ES2File.ReadFile(full);
    }

    public static ES2Reader Create(string path) => new ES2Reader(path);

    // Reads the next value in the order they were written.
    public T Read<T>()
    {
        if (position >= records.Count) throw new EndOfStreamException("ES2: no more data to read.");
        return (T)ES2File.ConvertTo(records[position++].Value, typeof(T));
    }

    public T Read<T>(string tag)
    {
        int i = records.FindLastIndex(r => r.Tag == tag);
        if (i < 0) throw new KeyNotFoundException("ES2: tag '" + tag + "' does not exist.");
        position = i + 1;
        return (T)ES2File.ConvertTo(records[i].Value, typeof(T));
    }

    public bool TagExists(string tag) => records.Exists(r => r.Tag == tag);

    public void Dispose() { }
}

internal static class ES2File
{
    internal struct Record
    {
        public string Tag;
        public object Value;
        public Record(string tag, object value) { Tag = tag; Value = value; }
    }

    const string Header = "ES2S1";

    // A relative path is relative to Application.persistentDataPath.
    internal static string FullPath(string path)
    {
        if (string.IsNullOrEmpty(path)) throw new ArgumentException("ES2: empty path.");
        return Path.IsPathRooted(path) ? path : Path.Combine(Application.persistentDataPath, path);
    }

    internal static void WriteFile(string fullPath, List<Record> records)
    {
        string dir = Path.GetDirectoryName(fullPath);
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        using (var w = new BinaryWriter(File.Create(fullPath)))
        {
            w.Write(Header);
            w.Write(records.Count);
            foreach (Record r in records)
            {
                w.Write(r.Tag != null);
                if (r.Tag != null) w.Write(r.Tag);
                WriteValue(w, r.Value);
            }
        }
    }

    internal static List<Record> ReadFile(string fullPath)
    {
        using (var rd = new BinaryReader(File.OpenRead(fullPath)))
        {
            if (rd.ReadString() != Header) throw new InvalidDataException("ES2: " + fullPath + " is not an ES2 file.");
            int n = rd.ReadInt32();
            var list = new List<Record>(n);
            for (int i = 0; i < n; i++)
            {
                string tag = rd.ReadBoolean() ? rd.ReadString() : null;
                list.Add(new Record(tag, ReadValue(rd)));
            }
            return list;
        }
    }

    static void WriteValue(BinaryWriter w, object v)
    {
        switch (v)
        {
            case null: w.Write((byte)0); break;
            case bool b: w.Write((byte)1); w.Write(b); break;
            case int i: w.Write((byte)2); w.Write(i); break;
            case float f: w.Write((byte)3); w.Write(f); break;
            case string s: w.Write((byte)4); w.Write(s); break;
            case Vector2 v2: w.Write((byte)5); w.Write(v2.x); w.Write(v2.y); break;
            case Vector3 v3: w.Write((byte)6); w.Write(v3.x); w.Write(v3.y); w.Write(v3.z); break;
            case Quaternion q: w.Write((byte)7); w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w); break;
            case Color c: w.Write((byte)8); w.Write(c.r); w.Write(c.g); w.Write(c.b); w.Write(c.a); break;
            case double d: w.Write((byte)10); w.Write(d); break;
            case Enum e: w.Write((byte)9); w.Write(Convert.ToInt64(e, CultureInfo.InvariantCulture)); break;
            case long or uint or short or ushort or byte or sbyte or char or ulong:
                w.Write((byte)9); w.Write(Convert.ToInt64(v, CultureInfo.InvariantCulture)); break;
            case IDictionary dict:
                w.Write((byte)21); w.Write(dict.Count);
                foreach (DictionaryEntry entry in dict) { WriteValue(w, entry.Key); WriteValue(w, entry.Value); }
                break;
            case IList list:
                w.Write((byte)20); w.Write(list.Count);
                foreach (object item in list) WriteValue(w, item);
                break;
            default: throw new NotSupportedException("ES2: cannot write a value of type " + v.GetType());
        }
    }

    static object ReadValue(BinaryReader r)
    {
        byte kind = r.ReadByte();
        switch (kind)
        {
            case 0: return null;
            case 1: return r.ReadBoolean();
            case 2: return r.ReadInt32();
            case 3: return r.ReadSingle();
            case 4: return r.ReadString();
            case 5: return new Vector2(r.ReadSingle(), r.ReadSingle());
            case 6: return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            case 7: return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            case 8: return new Color(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            case 9: return r.ReadInt64();
            case 10: return r.ReadDouble();
            case 20:
            {
                var items = new object[r.ReadInt32()];
                for (int i = 0; i < items.Length; i++) items[i] = ReadValue(r);
                return items;
            }
            case 21:
            {
                int n = r.ReadInt32();
                var pairs = new List<KeyValuePair<object, object>>(n);
                for (int i = 0; i < n; i++) pairs.Add(new KeyValuePair<object, object>(ReadValue(r), ReadValue(r)));
                return pairs;
            }
            default: throw new InvalidDataException("ES2: unknown value kind " + kind);
        }
    }

    // Turns a stored value into the type the reader asks for.
    internal static object ConvertTo(object raw, Type t)
    {
        if (raw is object[] items)
        {
            if (t.IsArray)
            {
                Type et = t.GetElementType();
                Array a = Array.CreateInstance(et, items.Length);
                for (int i = 0; i < items.Length; i++) a.SetValue(ConvertTo(items[i], et), i);
                return a;
            }
            if (t.IsGenericType && typeof(IList).IsAssignableFrom(t))
            {
                Type et = t.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in items) list.Add(ConvertTo(item, et));
                return list;
            }
        }
        else if (raw is List<KeyValuePair<object, object>> pairs && typeof(IDictionary).IsAssignableFrom(t) && t.IsGenericType)
        {
            Type[] args = t.GetGenericArguments();
            var dict = (IDictionary)Activator.CreateInstance(t);
            foreach (var p in pairs) dict[ConvertTo(p.Key, args[0])] = ConvertTo(p.Value, args[1]);
            return dict;
        }
        else if (raw == null)
        {
            if (!t.IsValueType) return null;
        }
        else if (t.IsInstanceOfType(raw)) return raw;
        else if (t.IsEnum) return Enum.ToObject(t, Convert.ToInt64(raw, CultureInfo.InvariantCulture));
        else if (raw is Vector3 v3 && t == typeof(Vector2)) return new Vector2(v3.x, v3.y);
        else if (raw is Vector2 v2 && t == typeof(Vector3)) return new Vector3(v2.x, v2.y, 0f);
        else if (raw is IConvertible && typeof(IConvertible).IsAssignableFrom(t) && t != typeof(string))
            return Convert.ChangeType(raw, t, CultureInfo.InvariantCulture);
        throw new InvalidCastException("ES2: stored " + (raw == null ? "null" : raw.GetType().Name) + " cannot be read as " + t.Name);
    }
}
