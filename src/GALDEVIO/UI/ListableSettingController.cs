/*
 * Steps through a setting's values with child buttons named LeftButton and RightButton, showing
 * the setting's text for the chosen value in the first child text label. The public click methods
 * invoke the same button listeners, so both input paths share the bounds checks and the label
 * update.
 */
using TMPro;
using UnityEngine.UI;

namespace GALDEVIO.UI
{
    public class ListableSettingController : SettingsUITabElement
    {
        Button leftButton, rightButton;
        TMP_Text labelText;

        int currentItemID;

        protected override void cacheComponents()
        {
            labelText = gameObject.GetComponentInChildren<TMP_Text>();
            Button[] buttons = gameObject.GetComponentsInChildren<Button>();

            foreach (Button button in buttons)
            {
                if (button.gameObject.name.Equals("LeftButton"))
                {
                    leftButton = button;
                }
                else if (button.gameObject.name.Equals("RightButton"))
                {
                    rightButton = button;
                }
            }

            leftButton.onClick.AddListener(() =>
            {
                // The index stops at 0, so a left press there does nothing.
                if (currentItemID - 1 < 0)
                    return;

                currentItemID--;

                onSettingChanged(currentItemID);
            });

            rightButton.onClick.AddListener(() =>
            {
                // The upper bound comes from the setting itself. With two items the index stops at
                // 1.
                if (currentItemID + 1 >= currentSetting.GetSettingItemsCount())
                    return;

                currentItemID++;
                onSettingChanged(currentItemID);
            });
        }

        void onSettingChanged(int newID)
        {
            labelText.text = currentSetting.GetStringValue(newID);
            currentSetting.OnSettingChanged(newID);
        }

        public override void OnLeftButtonClicked()
        {
            leftButton.onClick.Invoke();
        }

        public override void OnRightButtonClicked()
        {
            rightButton.onClick.Invoke();
        }
    }
}
