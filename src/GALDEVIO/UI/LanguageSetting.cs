/*
 * Offers one value per member of AvailableLanguages and raises OnLanguageChanged with the chosen
 * ID cast to that enum.
 */
using System;
using UnityEngine;
using GALDEVIO.Localization;

namespace GALDEVIO.UI
{
    public class LanguageSetting : MonoBehaviour, ISetting
    {
        public int GetSettingItemsCount()
        {
            return Enum.GetValues(typeof(AvailableLanguages)).Length;
        }

        public string GetStringValue(int valueID)
        {
            // The label is just the numeric ID, so ID 2 is shown as "2".
            return valueID.ToString();
        }

        public void OnSettingChanged(int newValueID)
        {
            // The cast picks the enum member whose numeric value equals the ID.
            if(SettingsManager.instance.OnLanguageChanged != null)
                SettingsManager.instance.OnLanguageChanged((AvailableLanguages)newValueID);
        }
    }
}
