/*
 * Fills the character screen's gun tab from a WeaponBase: its sprite and localized name are looked
 * up by tag, one bullet object is shown per point of max ammo, and three attribute bars get
 * sprites chosen by attribute value. InitContent is the only entry point and needs Awake to have
 * found the sibling localization controller.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using GALDEVIO.Localization;

namespace GALDEVIO.UI.PreLevel.CharacterScreen
{
    public class PreLevelGunTab : MonoBehaviour
    {
        #region Fields, Properties
        // Components
        [SerializeField] private GunSpritesMap gunSpritesMap;

        [SerializeField] private Image gunImg;
        [SerializeField] private TMP_Text weaponNameText;

        [Header("Gun specs")]
        [SerializeField] private Image powerBarImg;
        [SerializeField] private Image accurancyBarImg;
        [SerializeField] private Image weightBarImg;

        [SerializeField] private GameObject[] bulletGOs;
        [SerializeField] private Sprite[] barSprites;

        private CharacterScreenLocalizationController characterScreenLocalizationController;
        #endregion

        #region Unity API
        private void Awake()
        {
            characterScreenLocalizationController = gameObject.GetComponent<CharacterScreenLocalizationController>();
        }
        #endregion

        #region Class API
        public void InitContent(WeaponBase primary)
        {
            gunImg.sprite = gunSpritesMap.GetWeaponSprite(primary.Tag);

            // The weapon's tag must have an entry in the gun text resources for a name to be
            // found.
            weaponNameText.text = characterScreenLocalizationController.GetGunsTextResources().GetGunTextResourcesByTag(primary.Tag).GunNameText;

            initBulletsCount(primary.MaxAmmo);

            // Each attribute value indexes barSprites directly, so it must lie between 0 and
            // barSprites.Length - 1; with 6 sprites, power 3 shows barSprites[3]. The weight bar
            // shows StabilityAttribute.
            powerBarImg.sprite = barSprites[primary.PowerAttribute];
            accurancyBarImg.sprite = barSprites[primary.AccurancyAttribute];
            weightBarImg.sprite = barSprites[primary.StabilityAttribute];
        }

        private void initBulletsCount(int bulletsCount)
        {
            for (int i = 0; i < bulletGOs.Length; i++)
            {
                // Example: MaxAmmo 5 with 8 bullet objects shows 0 to 4 and hides 5 to 7; ammo
                // above the array length shows all of them, and 0 or less hides all.
                bulletGOs[i].SetActive(i < bulletsCount);
            }
        }
        #endregion
    }
}
