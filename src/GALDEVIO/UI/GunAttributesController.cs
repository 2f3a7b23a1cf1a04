/*
 * Fills the gun shop's attribute panel for one weapon: localized texts through a localization
 * controller found in a parent, a row of bullet icons for the magazine size, three stat bars whose
 * sprite is picked by the stat value, and either a price or a free label.
 */
using GALDEVIO.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace GALDEVIO.UI
{
    public class GunAttributesController: MonoBehaviour
    {
        [Space(10)]
        [SerializeField]
        private GameObject[] bulletGOs;

        [Space(10)]
        [SerializeField]
        private Image powerBarFillImg;
        [SerializeField]
        private Image accurancyBarFillImg;
        [SerializeField]
        private Image weightBarFillImg;

        [Space(10)]
        [SerializeField]
        private TMP_Text prizeValueText;
        [SerializeField]
        private TMP_Text freeMoneyValueText;


        [Space(10)]
        [SerializeField]
        private Sprite[] barFillSprites;

        private GunShopLocalizationController localizationController;

        private void Awake()
        {
            // Looked up once; SetupGunAttributes uses it, so the panel must sit under a
            // GunShopLocalizationController.
            localizationController = gameObject.GetComponentInParent<GunShopLocalizationController>();
        }

        private void setBulletsCount(
            int count
        )
        {
            // Shows the first count icons and hides the rest: with 6 icons and count 4, icons 0-3
            // are active and 4-5 inactive; a count of 0 or less hides all, and one above the array
            // length shows all.
            for(int i = 0; i < bulletGOs.Length; i++)
            {
                bulletGOs[i].SetActive(i < count);
            }
        }

        private void setPowerBarFill(
            int fillAmmount
        )
        {
            // The stat value is used directly as the sprite index, so each stat must lie from 0 to
            // barFillSprites.Length - 1; a power of 3 shows barFillSprites[3]. The accuracy and
            // weight bars work the same way.
            powerBarFillImg.sprite = barFillSprites[fillAmmount];
        }

        private void setAccurancyBarFill(
            int fillAmmount
        )
        {
            accurancyBarFillImg.sprite = barFillSprites[fillAmmount];
        }

        private void setWeightBarFill(
            int fillAmmount
        )
        {
            weightBarFillImg.sprite = barFillSprites[fillAmmount];
        }

        private void setPrize(
            int prize
        )
        {
            // A positive cost shows the price, for example "$ 150" for 150; a cost of 0 or less
            // hides the price and shows the free-money text instead.
            if(prize > 0)
            {
                prizeValueText.gameObject.SetActive(true);
                freeMoneyValueText.gameObject.SetActive(false);

                prizeValueText.text = string.Format("$ {0}", prize);
            }
            else
            {
                prizeValueText.gameObject.SetActive(false);
                freeMoneyValueText.gameObject.SetActive(true);
            }
        }

        public void SetupGunAttributes(
            ColtWeapon gun
        )
        {
            localizationController.UpdateLocalizedGunTexts(gun);

            setBulletsCount(gun.MaxAmmo);
            setPowerBarFill(gun.DamageDealt);
            setAccurancyBarFill(gun.Accuracy);
            setWeightBarFill(gun.Weight);

            setPrize(gun.MoneyCost);
        }
    }
}
