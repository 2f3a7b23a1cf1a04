/*
 * Offers ten voice volume value IDs and passes the chosen ID unchanged to OnVoiceVolumeChanged;
 * SettingsScreenController also uses this component to mark the last entry of its left column.
 */
using UnityEngine;

namespace GALDEVIO.UI
{
    public class VoiceVolumeSetting : MonoBehaviour, ISetting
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
            if(SettingsManager.instance.OnVoiceVolumeChanged != null)
                SettingsManager.instance.OnVoiceVolumeChanged(newValueID);
        }       
    }
}
