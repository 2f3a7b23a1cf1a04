/// <summary>
/// Names an item either by Item object or by string tag. Each constructor sets one of the two and
/// leaves the other null.
/// </summary>
public class ItemEventContext : EventContextBase {
    public ItemEventContext(MyBehaviour eventSource, Item itemObject) : base(eventSource) {
        ItemObject = itemObject;
    }

    public ItemEventContext(MyBehaviour source, string itemTag) : base(source) {
        ItemTag = itemTag;
    }

    #region Getters/Setters
    public Item ItemObject;
    public string ItemTag;
    #endregion
}
