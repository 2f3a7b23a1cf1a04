/*
 * Offers ten sound-effect volume value IDs and passes the chosen ID unchanged to
 * OnSfxVolumeChanged when a listener is attached.
 */
using UnityEngine;

namespace GALDEVIO.UI
{
    public class SfxVolumeSetting : MonoBehaviour, ISetting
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
            if(SettingsManager.instance.OnSfxVolumeChanged != null)
                SettingsManager.instance.OnSfxVolumeChanged(newValueID);
        }
    }
}
