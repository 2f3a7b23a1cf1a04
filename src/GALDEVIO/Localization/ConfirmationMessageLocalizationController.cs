/*
 * Localizes a confirmation dialog. localizeTexts sets the yes and no captions and keeps the loaded
 * message set. Each time the sibling ConfirmationMessageController reports the screen enabled, the
 * tag it passes picks which question and subquestion to show. A language change updates the
 * captions at once, but the question texts only on the next enable.
 */
using GALDEVIO.UI;
using TMPro;
using UnityEngine;

namespace GALDEVIO.Localization
{
    /// <summary>
    /// Localizes the screen according to detected language
    /// </summary>
    public class ConfirmationMessageLocalizationController : ScreenLocalizationControllerBase
    {
        [SerializeField]
        TMP_Text yesText;

        [SerializeField]
        TMP_Text noText;

        [SerializeField]
        TMP_Text mainQuestionText;

        [SerializeField]
        TMP_Text subquestionText;

        ConfirmationMessageTextResources textRes;

        ConfirmationMessageController messageController;

        public override void Awake()
        {
            base.Awake();
            messageController = gameObject.GetComponent<ConfirmationMessageController>();
        }

        public override void Start()
        {
            base.Start();
            // Subscribing here depends on messageController having been fetched in Awake. If no
            // ConfirmationMessageController sits on this GameObject, it is null and this line
            // throws.
            messageController.OnScreenEnabled += onScreenEnabled;
        }

        protected override void localizeTexts(AvailableLanguages newLanguage)
        {
            LocalizationTextsLoader localizationTextsLoader = new LocalizationTextsLoader();
            ConfirmationMessageTextResources cmTextRes = localizationTextsLoader.GetConfirmationMessageTextResources(newLanguage);

            yesText.text = cmTextRes.YesText;
            noText.text = cmTextRes.NoText;

            textRes = cmTextRes;
        }

        protected override void onLanguageChanged(AvailableLanguages newLanguage)
        {
            localizeTexts(newLanguage);
        }

        private void onScreenEnabled(string tag)
        {
            ConfirmationMessageTextResources.ConfirmationMessage msg = textRes.GetMessageByTag(tag);
            mainQuestionText.text = msg.MainQuestionText;
            subquestionText.text = msg.SubquestionText;
        }
    }

}
