/*
 * Text button that swaps the TMP font asset of its first child text between two Inspector assets
 * through the base class's focus hooks.
 */
using UnityEngine;
using TMPro;

namespace GALDEVIO
{
    namespace UI
    {
        public class ScreenTextButtonController : ScreenButtonControllerBase
        {
            [SerializeField] TMP_FontAsset focusedButtonFontAsset;
            [SerializeField] TMP_FontAsset unfocusedButtonFontAsset;
            TMP_Text buttonText;

            #region UnityLifecylce
            protected override void Awake()
            {
                base.Awake();
                buttonText = gameObject.GetComponentInChildren<TMP_Text>();
            }
            #endregion

            /// <summary>
            /// Runs after the unfocus trigger check and assigns focusedButtonFontAsset; the focus
            /// hook below assigns unfocusedButtonFontAsset.
            /// </summary>
            protected override void onDisableFocusAnimSetup()
            {
                buttonText.font = focusedButtonFontAsset;
            }

            protected override void onFocusAnimSetup()
            {
                buttonText.font = unfocusedButtonFontAsset;
            }
        }
    }
}
