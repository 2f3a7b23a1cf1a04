/*
 * Describes a notification to spawn: start position, NotificationSpawner type, optional text and
 * background sprite. Field initialisers run before the constructor body and are always
 * overwritten, so an explicit null optionalText still leaves Text null.
 */
using UnityEngine;

public class NotificationContext : EventContextBase {
    public NotificationContext(MyBehaviour eventSource, Vector2 notificationInitPosition, NotificationSpawner.NotificationTypes notificationType, string optionalText = "", Sprite sprite = null) : base(eventSource) {
        InitialPosition = notificationInitPosition;
        NotificationType = notificationType;
        Text = optionalText;
        BackgroundSprite = sprite;
    }

    #region Getters/Setters
    public Vector2 InitialPosition = Vector2.zero;
    public NotificationSpawner.NotificationTypes NotificationType;
    public string Text = string.Empty;
    public Sprite BackgroundSprite;
    #endregion
}
