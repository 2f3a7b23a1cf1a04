/*
 * Turns a two-value choice into a bool for SettingsManager's OnVibrationChanged event, where value
 * ID 1 means vibration on and any other ID means off.
 */
using UnityEngine;

namespace GALDEVIO.UI
{
    public class VibrationSetting : MonoBehaviour, ISetting
    {
        public int GetSettingItemsCount()
        {
            // 0 = no vibration, 1 = vibration
            return 2;
        }

        public string GetStringValue(int valueID)
        {
            return string.Empty;
        }

        public void OnSettingChanged(int newValueID)
        {
            // The event is skipped when nothing has subscribed to it.
            if(SettingsManager.instance.OnVibrationChanged != null)
                SettingsManager.instance.OnVibrationChanged(newValueID == 1);
        }
    }
}
