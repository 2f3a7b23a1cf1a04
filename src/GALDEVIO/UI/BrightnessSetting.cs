/*
 * Ten-value setting, 0 to 9, with empty display text. Each chosen value is passed unchanged to the
 * settings manager's brightness callback when one is registered.
 */
using UnityEngine;

namespace GALDEVIO.UI
{
	public class BrightnessSetting : MonoBehaviour, ISetting
    {
        public int GetSettingItemsCount()
        {
            return 10;
        }

        public string GetStringValue(int valueID)
        {
            return string.Empty;
        }

        public void OnSettingChanged(int newValueID)
        {
            if (SettingsManager.instance.OnBrightnessChanged != null)
                SettingsManager.instance.OnBrightnessChanged(newValueID);
        }
	}
}
