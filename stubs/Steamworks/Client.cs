// Stand-in for Facepunch.Steamworks' Client, Stats and Achievements (not Facepunch.Steamworks, no Steam): stats and achievements kept in memory.
using System;
using System.Collections.Generic;

namespace Facepunch.Steamworks
{
    public class Client : IDisposable
    {
        // Null until something creates a client, as when Steam is not running.
        public static Client Instance { get; private set; }

        public uint AppId { get; }
        public bool IsValid { get; private set; }
        public Stats Stats { get; } = new Stats();
        public Achievements Achievements { get; } = new Achievements();

        public Client(uint appId)
        {
            AppId = appId;
            // Facepunch.Steamworks leaves a client invalid when Steam fails to initialise, but
            // here every new client is valid at once and becomes Instance.
            IsValid = true;
            Instance = this;
        }

        public void Dispose()
        {
            IsValid = false;
            if (Instance == this) Instance = null;
        }
    }

    public class Stats
    {
        readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        // How many times StoreStats ran (Set with store = true stores too).
        public int StoreCount { get; private set; }

        public int GetInt(string name) => ints.TryGetValue(name, out int v) ? v : 0;

        public bool Set(string name, int value, bool store = true)
        {
            ints[name] = value;
            if (store) StoreStats();
            return true;
        }

        public bool StoreStats() { StoreCount++; return true; }
    }

    public class Achievement
    {
        public string Id { get; }
        public bool State { get; internal set; }
        public DateTime UnlockTime { get; internal set; }
        internal Achievement(string id) { Id = id; }
    }

    public class Achievements
    {
        readonly Dictionary<string, Achievement> all = new Dictionary<string, Achievement>();

        public Achievement Find(string identifier) => all.TryGetValue(identifier, out Achievement a) ? a : null;

        public bool Trigger(string id, bool apply = true)
        {
            Achievement a = Get(id);
            if (!a.State) { a.State = true; a.UnlockTime = DateTime.Now; }
            return true;
        }

        public bool Reset(string id)
        {
            Get(id).State = false;
            return true;
        }

        Achievement Get(string id)
        {
            if (!all.TryGetValue(id, out Achievement a)) all[id] = a = new Achievement(id);
            return a;
        }
    }
}
