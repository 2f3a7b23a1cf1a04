namespace GALDEVIO.UI
{
    /// <summary>
    /// A listable option of the settings screen: a count of values, their labels and what a change does.
    /// </summary>
    public interface ISetting
    {
        int GetSettingItemsCount();
        string GetStringValue(int valueID);
        void OnSettingChanged(int newValueID);
    }
}
