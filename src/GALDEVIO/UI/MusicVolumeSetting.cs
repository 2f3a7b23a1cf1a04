/*
 * Offers ten music volume value IDs and passes the chosen ID unchanged to OnMusicVolumeChanged
 * when a listener is attached.
 */
using UnityEngine;

namespace GALDEVIO.UI
{
    public class MusicVolumeSetting : MonoBehaviour, ISetting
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
            if(SettingsManager.instance.OnMusicVolumeChanged != null)
                SettingsManager.instance.OnMusicVolumeChanged(newValueID);
        }
    }
}
