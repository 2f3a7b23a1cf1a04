/*
 * Turns a two-value choice into a bool for SettingsManager's OnTutorialsChanged event, where value
 * ID 1 means tutorials on and any other ID means off.
 */
using UnityEngine;

namespace GALDEVIO.UI
{
    public class TutorialsSetting : MonoBehaviour, ISetting
    {
        public int GetSettingItemsCount()
        {
            // 0 = no tutorials, 1 = tutorials
            return 2;
        }

        public string GetStringValue(int valueID)
        {
            return string.Empty;
        }

        public void OnSettingChanged(int newValueID)
        {
            // The event is skipped when nothing has subscribed to it.
            if(SettingsManager.instance.OnTutorialsChanged != null)
                SettingsManager.instance.OnTutorialsChanged(newValueID == 1);
        }
    }
}
