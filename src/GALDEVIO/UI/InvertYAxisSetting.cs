/*
 * Turns a two-value choice into a bool for SettingsManager's OnYAxisInvertChanged event, where
 * value ID 1 means inverted and any other ID means not inverted.
 */
using UnityEngine;

namespace GALDEVIO.UI
{
    public class InvertYAxisSetting : MonoBehaviour, ISetting
    {
        public int GetSettingItemsCount()
        {
            // value 0 = Invert Y-Axis off, value 1 = Invert Y-Axis on
            return 2;
        }

        public string GetStringValue(int valueID)
        {
            return string.Empty;
        }

        public void OnSettingChanged(int newValueID)
        {
            // The event is raised only when at least one handler is attached.
            if (SettingsManager.instance.OnYAxisInvertChanged != null)
                SettingsManager.instance.OnYAxisInvertChanged(newValueID == 1);
        }
    }
}
