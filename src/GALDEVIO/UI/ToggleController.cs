/*
 * Settings entry backed by a Unity Toggle: its onValueChanged listener updates the label and fill
 * graphic and sends 1 or 0 to the attached setting. Left and right input both invoke that listener
 * with the opposite of the current state, so either direction flips the value.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GALDEVIO.UI
{
    public class ToggleController : SettingsUITabElement
    {
        TMP_Text labelText;
        GameObject fillImgGO;
        Toggle currentToggle;

        protected override void cacheComponents()
        {
            currentToggle = gameObject.GetComponent<Toggle>();
            labelText = gameObject.GetComponentInChildren<TMP_Text>();
            // Uses the first child Image named FillImg; First throws if no child has that name.
            fillImgGO = gameObject.GetComponentsInChildren<Image>().First(go => go.name.Equals("FillImg")).gameObject;

            currentToggle.onValueChanged.AddListener((bool isActive) =>
            {
                currentToggle.isOn = isActive;
                if (isActive)
                    setToggleGraphicsOn();
                else
                    setToggleGraphicsOff();

                // On maps to value ID 1 and off to 0, which matches the two-value setting
                // components.
                currentSetting.OnSettingChanged(isActive ? 1 : 0);
            });
        }

        private void setToggleGraphicsOn()
        {
            labelText.text = "On";
            fillImgGO.SetActive(true);
        }

        private void setToggleGraphicsOff()
        {
            labelText.text = "Off";
            fillImgGO.SetActive(false);
        }

        public override void OnLeftButtonClicked()
        {
            currentToggle.onValueChanged.Invoke(!currentToggle.isOn);
        }

        public override void OnRightButtonClicked()
        {
            currentToggle.onValueChanged.Invoke(!currentToggle.isOn);
        }
    }
}
