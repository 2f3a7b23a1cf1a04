/*
 * Fills the bounty board's fixed labels and button captions from the bounty-board text file for
 * the given language, and separately fills the title, details, quote and reward fields for one
 * bounty target. LoadBountySpecificTexts remembers the target ID, so each later localizeTexts call
 * reloads that bounty's texts too. Before the first such call, only the fixed labels are
 * localized.
 */
using GALDEVIO.UI;
using TMPro;
using UnityEngine;

namespace GALDEVIO.Localization
{
    /// <summary>
    /// Localizes the screen according to detected language
    /// </summary>
    public class BountyBoardLocalizationController : ScreenLocalizationControllerBase
    {
        [SerializeField]
        TMP_Text wantedDeadOrAliveText;

        [SerializeField]
        TMP_Text rewardText;

        [SerializeField]
        TMP_Text[] takeBountyTexts;

        [SerializeField]
        TMP_Text[] exitTexts;

        [Header("Bounty specific")]
        [SerializeField]
        TMP_Text bountyTitleText;

        [SerializeField]
        TMP_Text bountyDetailsText;

        [SerializeField]
        TMP_Text bountyQuoteText;

        [SerializeField]
        TMP_Text bountyRewardAmmountText;

        /// <summary>
        /// Null until LoadBountySpecificTexts is first called. While it stays null, localizeTexts
        /// skips the bounty-specific fields.
        /// </summary>
        private string bountyTargetID;

        protected override void onLanguageChanged(AvailableLanguages newLanguage)
        {
            localizeTexts(newLanguage);
        }

        protected override void localizeTexts(AvailableLanguages newLanguage)
        {
            LocalizationTextsLoader localizationTextsLoader = new LocalizationTextsLoader();
            BountyBoardTextResources bountyBoardTextRes = localizationTextsLoader.GetBountyBoardTextResources(newLanguage);

            wantedDeadOrAliveText.text = bountyBoardTextRes.WantedDeadOrAliveText;
            rewardText.text = bountyBoardTextRes.RewardText;

            foreach (var txt in takeBountyTexts)
            {
                txt.text = bountyBoardTextRes.TakeBountyText;
            }

            foreach (var ext in exitTexts)
            {
                ext.text = bountyBoardTextRes.ExitText;
            }

            if (bountyTargetID != null)
            {
                LoadBountySpecificTexts(bountyTargetID);
            }
        }

        public void LoadBountySpecificTexts(string bountyTargetID)
        {
            this.bountyTargetID = bountyTargetID;
            LocalizationTextsLoader localizationTextsLoader = new LocalizationTextsLoader();
            // The language comes from LanguageManager rather than from a parameter. When this runs
            // inside localizeTexts, the bounty fields use whatever language LanguageManager
            // reports at that moment, which may differ from newLanguage.
            BountySpecificTextResources.BountyTextResources bountyTextRes = localizationTextsLoader.GetBountySpecificTextResources(LanguageManager.instance.GetCurrentLanguage, bountyTargetID);
            bountyTitleText.text = bountyTextRes.TitleText;
            bountyDetailsText.text = bountyTextRes.DetailsText;
            bountyQuoteText.text = bountyTextRes.QuoteText;
            bountyRewardAmmountText.text = bountyTextRes.RewardAmmountText;
        }
    }

}
