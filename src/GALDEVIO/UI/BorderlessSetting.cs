/*
 * Two-value setting with no display text. A change is forwarded to the settings manager's
 * borderless callback when one is registered, with value 1 meaning true and anything else meaning
 * false.
 */
using UnityEngine;

namespace GALDEVIO.UI
{
	public class BorderlessSetting : MonoBehaviour, ISetting
    {
        public int GetSettingItemsCount()
        {
            return 2;
        }

        public string GetStringValue(int valueID)
        {
            return string.Empty;
        }

        public void OnSettingChanged(int newValueID)
        {
            if (SettingsManager.instance.OnBorderlessChanged != null)
                SettingsManager.instance.OnBorderlessChanged(newValueID == 1);
        }
	}
}
