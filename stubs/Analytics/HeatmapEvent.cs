// Stand-in for Unity Analytics Heatmap's HeatmapEvent (not that library, no network): sent events are kept in memory.
using System.Collections.Generic;
using UnityEngine;

namespace UnityAnalyticsHeatmap
{
    public static class HeatmapEvent
    {
        public struct Record
        {
            public string Name;
            public Vector3 Position;
            public float Time;
            public Dictionary<string, object> Options;
        }

        static readonly List<Record> sent = new List<Record>();
        public static IReadOnlyList<Record> Sent => sent;

        public static void Send(string eventName, Vector3 v, float time, Dictionary<string, object> options = null) =>
            sent.Add(new Record { Name = eventName, Position = v, Time = time, Options = options });

        public static void Send(string eventName, Vector3 v, Dictionary<string, object> options = null) =>
            Send(eventName, v, 0f, options);

        /// <summary>
        /// This stub records only the Transform's position, whereas the Heatmap library also sends
        /// its rotation.
        /// </summary>
        public static void Send(string eventName, Transform trans, float time, Dictionary<string, object> options = null) =>
            Send(eventName, trans.position, time, options);

        public static void Clear() => sent.Clear();
    }
}
