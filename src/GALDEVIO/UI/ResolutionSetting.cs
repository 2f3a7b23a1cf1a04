/*
 * Lists the display resolutions from Screen.resolutions, cached in Start, as setting values; each
 * ID indexes that array for both its label and the Resolution sent to OnResolutionChanged.
 */
using UnityEngine;

namespace GALDEVIO.UI
{
    public class ResolutionSetting : MonoBehaviour, ISetting
    {
        private Resolution[] availableResolutions;

        private void Start()
        {
            availableResolutions = Screen.resolutions;
        }

        public int GetSettingItemsCount()
        {
            // The count depends on Start having filled the array.
            return availableResolutions.Length;
        }

        public string GetStringValue(int valueID)
        {
            Resolution resolution = availableResolutions[valueID];
            // For example, a 1920 by 1080 entry is shown as "1920 x 1080".
            return string.Format("{0} x {1}", resolution.width, resolution.height);
        }

        public void OnSettingChanged(int newValueID)
        {
            if (SettingsManager.instance.OnResolutionChanged != null)
                SettingsManager.instance.OnResolutionChanged(availableResolutions[newValueID]);
        }
    }
}
