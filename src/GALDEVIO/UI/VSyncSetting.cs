/*
 * Turns a two-value choice into a bool for SettingsManager's OnVSyncChanged event, where value ID
 * 1 means vsync on and any other ID means off.
 */
using UnityEngine;

namespace GALDEVIO.UI
{
    public class VSyncSetting : MonoBehaviour, ISetting
    {
        public int GetSettingItemsCount()
        {
            // value 0 = vsync off, value 1 = vsync on
            return 2; 
        }

        public string GetStringValue(int valueID)
        {
            return string.Empty;
        }

        public void OnSettingChanged(int newValueID)
        {
            // The event is skipped when nothing has subscribed to it.
            if (SettingsManager.instance.OnVSyncChanged != null)
                SettingsManager.instance.OnVSyncChanged(newValueID == 1);
        }
    }
}
