/*
 * Static helpers that pass heatmap events straight to the UnityAnalyticsHeatmap HeatmapEvent.Send
 * overloads. They take either a raw position with or without a time, or a Transform with a time;
 * the enum overload first turns a fixed event name into its string.
 */
using System.Collections.Generic;

public class AnalyticsSender
{
    public static void SendHeatmapEvent(string eventName, UnityEngine.Vector3 v, float time, Dictionary<string, object> options = null)
    {
        UnityAnalyticsHeatmap.HeatmapEvent.Send(eventName, v, time, options);
    }

    public static void SendHeatmapEvent(string eventName, UnityEngine.Vector3 v, Dictionary<string, object> options = null)
    {
        UnityAnalyticsHeatmap.HeatmapEvent.Send(eventName, v, options);
    }

    public static void SendHeatmapEvent(string eventName, UnityEngine.Transform trans, float time, Dictionary<string, object> options = null)
    {
        UnityAnalyticsHeatmap.HeatmapEvent.Send(eventName, trans, time, options);
    }

    /// <summary>
    /// Heatmap event names the game sends by name rather than as a string.
    /// </summary>
    public enum HeatMapEventName
    {
        respawn,
    }

    public static void SendHeatmapEvent(HeatMapEventName category, UnityEngine.Transform position, float playerActivityTime, Dictionary<string, object> options = null)
    {
        // The enum member's name becomes the event string, so respawn is sent as "respawn";
        // renaming a member changes the reported event name.
        SendHeatmapEvent(category.ToString(), position, playerActivityTime, options);
    }

}
