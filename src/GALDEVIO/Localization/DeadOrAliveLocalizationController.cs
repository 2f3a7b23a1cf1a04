/*
 * Localizes the dead-or-alive choice screen. localizeTexts sets every decide caption and keeps the
 * loaded texts, and the radial controller's focus events swap the state and description fields
 * between the alive and dead variants.
 */
using GALDEVIO.UI.DeadOrAlive;
using TMPro;
using UnityEngine;

namespace GALDEVIO.Localization
{
    /// <summary>
    /// Localizes the screen according to detected language
    /// </summary>
    public class DeadOrAliveLocalizationController : ScreenLocalizationControllerBase
    {
        [SerializeField]
        TMP_Text[] decideTexts;

        [SerializeField]
        TMP_Text stateText;

        [SerializeField]
        TMP_Text descriptionText;

        DeadOrAliveTextResources textRes;
        public override void Awake()
        {
            base.Awake();
            // GetComponentInChildren also searches this GameObject itself. The handlers hooked
            // here read textRes, so localizeTexts must have run before either option is focused.
            RadialDeadOrAliveController daolController = gameObject.GetComponentInChildren<RadialDeadOrAliveController>();
            daolController.OnLeftOptionFocused += onLeftOption;
            daolController.OnRightOptionFocused += onRightOption;
        }

        /// <summary>
        /// Left focus maps to the alive texts and right focus to the dead texts, so swapping the
        /// two handlers swaps the meaning of the two sides.
        /// </summary>
        private void onLeftOption()
        {
            stateText.text = textRes.AliveText;
            descriptionText.text = textRes.AliveDescription;
        }

        private void onRightOption()
        {
            stateText.text = textRes.DeadText;
            descriptionText.text = textRes.DeadDescription;
        }

        protected override void localizeTexts(AvailableLanguages newLanguage)
        {
            LocalizationTextsLoader localizationTextsLoader = new LocalizationTextsLoader();
            DeadOrAliveTextResources daolTextRes = localizationTextsLoader.GetDeadOrAliveTextResources(newLanguage);

            foreach (var txt in decideTexts)
            {
                txt.text = daolTextRes.DecideText;
            }

            textRes = daolTextRes;
        }

        protected override void onLanguageChanged(AvailableLanguages newLanguage)
        {
            localizeTexts(newLanguage);
        }
    }

}
