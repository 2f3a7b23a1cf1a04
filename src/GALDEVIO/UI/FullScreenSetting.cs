/*
 * Turns a two-value fullscreen choice into a bool for SettingsManager's OnFullscreenChanged event,
 * where value ID 1 means true and any other ID means false.
 */
using UnityEngine;

namespace GALDEVIO.UI
{
    public class FullScreenSetting : MonoBehaviour, ISetting
    {
        public int GetSettingItemsCount()
        {
            // 0 = no fullscreen, 1 = fullscreen
            return 2; 
        }

        public string GetStringValue(int valueID)
        {
            return string.Empty;
        }

        public void OnSettingChanged(int newValueID)
        {
            // The event is skipped when nothing has subscribed to it.
            if (SettingsManager.instance.OnFullscreenChanged != null)
                SettingsManager.instance.OnFullscreenChanged(newValueID == 1);
        }
    }
}
