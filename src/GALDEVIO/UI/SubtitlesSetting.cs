/*
 * Turns a two-value choice into a bool for SettingsManager's OnSubtitlesChanged event, where value
 * ID 1 means subtitles on and any other ID means off.
 */
using UnityEngine;

namespace GALDEVIO.UI
{
    public class SubtitlesSetting : MonoBehaviour, ISetting
    {
        public int GetSettingItemsCount()
        {
            // value 0 = Subtitles off, value 1 = Subtitles on
            return 2;
        }

        public string GetStringValue(int valueID)
        {
            return string.Empty;
        }

        public void OnSettingChanged(int newValueID)
        {
            // The event is raised only when at least one handler is attached.
            if (SettingsManager.instance.OnSubtitlesChanged != null)
                SettingsManager.instance.OnSubtitlesChanged(newValueID == 1);
        }
    }
}
