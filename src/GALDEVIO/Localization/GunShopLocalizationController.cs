/*
 * Localizes the gun shop. localizeTexts fills the fixed labels and the shared select, buy and exit
 * captions, while the per-gun name, description and cite come from a guns text set that exists
 * only between a GunShopEnterEvent and a GunShopLeaveEvent. Awake first collects the shared
 * captions by GameObject name. A language change relabels everything, and if the sibling
 * GunShopScreenController reports its screen enabled, it also reloads the gun texts and redraws
 * the current weapon.
 */
using System.Collections.Generic;
using GALDEVIO.UI;
using UnityEngine;
using TMPro;

namespace GALDEVIO.Localization
{
    /// <summary>
    /// Localizes the screen according to detected language
    /// </summary>
    public class GunShopLocalizationController : ScreenLocalizationControllerBase
    {
        [SerializeField]
        TMP_Text gunNameText;

        [SerializeField]
        TMP_Text gunDescriptionText;

        [SerializeField]
        TMP_Text gunCiteText;

        [Space(10)]
        [SerializeField]
        TMP_Text gunStoreText;

        [SerializeField]
        TMP_Text alreadyPurchasedText;

        [SerializeField]
        TMP_Text outOfStockText;

        [SerializeField]
        TMP_Text notEnoughMoneyText;

        [Space(10)]
        [SerializeField]
        TMP_Text chamberSizeText;

        [SerializeField]
        TMP_Text powerText;

        [SerializeField]
        TMP_Text accurancyText;

        [SerializeField]
        TMP_Text weightText;

        [Space(10)]
        [SerializeField]
        TMP_Text prizeText;

        [SerializeField]
        TMP_Text youHaveText;

        [SerializeField]
        TMP_Text freeText;

        /// <summary>
        /// Filled by cacheReferences from child names rather than from the Inspector. localizeTexts
        /// loops over these arrays, so they must be filled before it runs.
        /// </summary>
        private TMP_Text[] selectTexts;
        private TMP_Text[] buyTexts;
        private TMP_Text[] exitTexts;

        /// <summary>
        /// Loaded on entering the shop and set to null on leaving, so UpdateLocalizedGunTexts works
        /// only while the shop is open.
        /// </summary>
        private GunsTextResources gunsTextResources;

        public override void Awake()
        {
            base.Awake();
            cacheReferences();
        }

        protected override void SubscribeForEvents()
        {
            base.SubscribeForEvents();
            Subscribe<GunShopEnterEvent>(onGunshopEntered);
            Subscribe<GunShopLeaveEvent>(onGunshopLeaved);
            
        }

        protected override void onLanguageChanged(AvailableLanguages newLanguage)
        {
            localizeTexts(newLanguage);
            // Fetched on every language change and expected on this same GameObject; without it
            // the next line throws.
            GunShopScreenController gunShopScreenController = gameObject.GetComponent<GunShopScreenController>();
            // When the shop is closed the gun texts are skipped, because they are loaded again on
            // the next GunShopEnterEvent.
            if (gunShopScreenController.IsScreenEnabled)
            {
                loadGunsTextResources(newLanguage);
                UpdateLocalizedGunTexts(gunShopScreenController.CurrentColtWeapon);
            }
      
        }

        private void cacheReferences()
        {
            //cache references for texts that are shared
            TMP_Text[] children = gameObject.GetComponentsInChildren<TMP_Text>(true);
            List<TMP_Text> selTexts = new List<TMP_Text>();
            List<TMP_Text> buyTexts = new List<TMP_Text>();
            List<TMP_Text> exitTexts = new List<TMP_Text>();

            for (int i = 0; i < children.Length; i++)
            {
                // Matching is exact and case-sensitive on the GameObject name, so a child named,
                // for example, SelectText (1) is not collected.
                if (children[i].gameObject.name.Equals("SelectText"))
                {
                    selTexts.Add(children[i]);
                }
                else if (children[i].gameObject.name.Equals("BuyText"))
                {
                    buyTexts.Add(children[i]);
                }
                else if (children[i].gameObject.name.Equals("ExitText"))
                {
                    exitTexts.Add(children[i]);
                }
            }
            this.selectTexts = selTexts.ToArray();
            this.buyTexts = buyTexts.ToArray();
            this.exitTexts = exitTexts.ToArray();

            // Two of each caption are expected. Any other count only logs a warning, and whatever
            // captions were found are still used.
            if (this.selectTexts.Length != 2 || this.buyTexts.Length != 2 || this.exitTexts.Length != 2)
            {
                Debug.LogWarning("References not cached properly!");
            }
        }

        public void UpdateLocalizedGunTexts(ColtWeapon gun)
        {
            // Looks the gun up by its Tag in the loaded set, so gunsTextResources must be non-null
            // here, that is, the shop must have been entered and not yet left.
            GunsTextResources.GunTextResources gunRes = gunsTextResources.GetGunTextResourcesByTag(gun.Tag);
            gunNameText.text = gunRes.GunNameText;
            gunDescriptionText.text = gunRes.GunDescriptionText;
            gunCiteText.text = gunRes.GunCiteText;
        }

        private void onGunshopEntered(EventContextBase context)
        {
            // The handler reads nothing from the context, so the language is taken from
            // LanguageManager at the moment of entering.
            loadGunsTextResources(LanguageManager.instance.GetCurrentLanguage);
        }

        private void onGunshopLeaved(EventContextBase context)
        {
            gunsTextResources = null;
        }

        private void loadGunsTextResources(AvailableLanguages language)
        {
            LocalizationTextsLoader localizationTextsLoader = new LocalizationTextsLoader();
            gunsTextResources = localizationTextsLoader.GetGunsTextResources(language);
        }

        protected override void localizeTexts(AvailableLanguages newLanguage)
        {

            LocalizationTextsLoader localizationTextsLoader = new LocalizationTextsLoader();
            GunShopTextResources gunShopTextResourceHolder = localizationTextsLoader.GetGunStoreTextResources(newLanguage);

            gunStoreText.text = gunShopTextResourceHolder.GunStoreText;
            outOfStockText.text = gunShopTextResourceHolder.OutOfStockText;
            notEnoughMoneyText.text = gunShopTextResourceHolder.NotEnoughMoneyText;
            alreadyPurchasedText.text = gunShopTextResourceHolder.AlreadyPurchasedText;
            chamberSizeText.text = gunShopTextResourceHolder.ChamberSizeText;
            powerText.text = gunShopTextResourceHolder.PowerText;
            accurancyText.text = gunShopTextResourceHolder.AccurancyText;
            weightText.text = gunShopTextResourceHolder.WeightText;
            prizeText.text = gunShopTextResourceHolder.PrizeText;
            youHaveText.text = gunShopTextResourceHolder.YouHaveText;
            freeText.text = gunShopTextResourceHolder.FreeText;


            //shared texts
            foreach (var txt in selectTexts)
            {
                txt.text = gunShopTextResourceHolder.SelectText;
            }

            foreach (var txt in buyTexts)
            {
                txt.text = gunShopTextResourceHolder.BuyText;
            }

            foreach (var txt in exitTexts)
            {
                txt.text = gunShopTextResourceHolder.ExitText;
            }
        }
    }

}
