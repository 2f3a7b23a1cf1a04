/*
 * Pairs an integer score value with an initial Vector2 position. Both are settable properties
 * filled by the constructor.
 */
using UnityEngine;

public class ScoreNotificationSpawnEventContext : EventContextBase {
    public ScoreNotificationSpawnEventContext(MyBehaviour eventSource, Vector2 intialPosition, int scoreValue) : base(eventSource) {
        InitialPostion = intialPosition;
        ScoreValue = scoreValue;
    }

    #region Getters/Setters
    public Vector2 InitialPostion { get; set; }
    public int ScoreValue { get; set; }
    #endregion
}
