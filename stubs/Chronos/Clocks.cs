// Stand-in for Chronos' Clock, GlobalClock, LocalClock and Timekeeper (not Chronos): time scales multiply up the parent chain.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Chronos
{
    public abstract class Clock : MonoBehaviour
    {
        public float localTimeScale = 1f;
        public bool paused;
        public string parentKey;
        [NonSerialized] GlobalClock explicitParent;

        public GlobalClock parent
        {
            get
            {
                if (explicitParent != null) return explicitParent;
                return string.IsNullOrEmpty(parentKey) ? null : Timekeeper.FindClock(parentKey);
            }
            set { explicitParent = value; parentKey = value != null ? value.key : null; }
        }

        // Effective scale: own local scale times every parent's, 0 when this or any parent is paused.
        public float timeScale => ComputeTimeScale(0);

        internal float ComputeTimeScale(int depth)
        {
            if (paused) return 0f;
            GlobalClock p = depth < 32 ? parent : null;
            if (p == this) p = null;
            return localTimeScale * (p != null ? p.ComputeTimeScale(depth + 1) : 1f);
        }
    }

    public class GlobalClock : Clock
    {
        public string key;
        internal static readonly List<GlobalClock> All = new List<GlobalClock>();

        void Awake() { if (!All.Contains(this)) All.Add(this); }
        void OnDestroy() { All.Remove(this); }
    }

    public class LocalClock : Clock
    {
    }

    public class Timekeeper : MonoBehaviour
    {
        static Timekeeper s_instance;

        public static Timekeeper instance
        {
            get
            {
                if (s_instance == null) s_instance = FindObjectOfType<Timekeeper>();
                return s_instance;
            }
        }

        void Awake()
        {
            if (s_instance == null) s_instance = this;
        }

        void OnDestroy() { if (s_instance == this) s_instance = null; }

        public GlobalClock Clock(string key)
        {
            GlobalClock c = FindClock(key);
            // This stub throws ArgumentException for an unknown key, whereas Chronos throws its
            // own ChronosException.
            if (c == null) throw new ArgumentException("Unknown global clock '" + key + "'.");
            return c;
        }

        // The registry of live global clocks, looked up by their current key.
        internal static GlobalClock FindClock(string key)
        {
            if (string.IsNullOrEmpty(key)) return null;
            GlobalClock.All.RemoveAll(c => c == null);
            foreach (GlobalClock c in GlobalClock.All)
                if (string.Equals(c.key, key, StringComparison.Ordinal)) return c;
            return null;
        }
    }
}
