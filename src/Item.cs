/*
 * Base pickup item asset; OnItemPickUp does nothing unless a subclass overrides it.
 */
using UnityEngine;

public class Item : ScriptableObject
{
    public string ItemName;
    public string Tag;
    public Sprite NotificationSprite;

    public virtual void OnItemPickUp(PlayerSystemHub player)
    {
    }
}
