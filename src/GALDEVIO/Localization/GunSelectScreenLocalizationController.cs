/*
 * Localizes the gun-select screen's revolver heading, stat labels and button tips. It remembers
 * the language so that other code can later fetch per-gun texts in that same language through
 * GetGunsTextResources.
 */
using GALDEVIO.UI;
using TMPro;
using UnityEngine;

namespace GALDEVIO.Localization
{
    public class GunSelectScreenLocalizationController : ScreenLocalizationControllerBase
    {
        [SerializeField]
        TMP_Text jacksRevolverText;

        [Header("Gun details")]
        [SerializeField]
        TMP_Text ChamberSizeText;

        [SerializeField]
        TMP_Text PowerText;

        [SerializeField]
        TMP_Text AccurancyText;

        [SerializeField]
        TMP_Text WeightText;

        [Header("Button tips")]
        [SerializeField]
        TMP_Text[] SelectText;

        [SerializeField]
        TMP_Text[] EquipText;

        [SerializeField]
        TMP_Text[] BackText;


        /// <summary>
        /// Set only by localizeTexts. Until then it holds the enum's default value, and
        /// GetGunsTextResources would load that language.
        /// </summary>
        AvailableLanguages currentLanguage;

        protected override void localizeTexts(AvailableLanguages newLanguage)
        {
            currentLanguage = newLanguage;
            LocalizationTextsLoader localizationTextsLoader = new LocalizationTextsLoader();
            GunSelectScreenTextResources gstrHolder = localizationTextsLoader.GetGunSelectScreenTextResources(newLanguage);
            jacksRevolverText.text = gstrHolder.JacksRevolverText;
            ChamberSizeText.text = gstrHolder.ChamberSizeText;
            PowerText.text = gstrHolder.PowerText;
            AccurancyText.text = gstrHolder.AccurancyText;
            WeightText.text = gstrHolder.WeightText;

            // The loop runs over SelectText's length and indexes EquipText and BackText by the
            // same i, so those two arrays need at least as many entries as SelectText.
            for (int i = 0; i < SelectText.Length; i++)
            {
                SelectText[i].text = gstrHolder.SelectText;
                EquipText[i].text = gstrHolder.EquipText;
                BackText[i].text = gstrHolder.BackText;
            }
        }

        protected override void onLanguageChanged(AvailableLanguages newLanguage)
        {
            localizeTexts(newLanguage);
        }

        public GunsTextResources GetGunsTextResources()
        {
            // Loads and parses the guns file anew on every call; nothing here keeps the result.
            LocalizationTextsLoader localizationTextsLoader = new LocalizationTextsLoader();
            return localizationTextsLoader.GetGunsTextResources(currentLanguage);
        }
    }

}
