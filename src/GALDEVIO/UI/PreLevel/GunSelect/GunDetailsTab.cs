/*
 * Updates the gun selection screen's detail panel each time the sibling GunsSelectionController
 * reports a focused weapon. It shows bullet icons for max ammo, sets three attribute bars from
 * barSprites by value, and fills the localized name, cite and description found by the weapon's
 * tag. A null weapon logs a warning and leaves the previous details on screen.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using GALDEVIO.UI.PreLevel.GunSelect;

using GALDEVIO.Localization;

namespace GALDEVIO.UI.PreLevel.GunSelect
{
    public class GunDetailsTab : MonoBehaviour
    {
        #region Fields, Properties
        // Components
        private GunsSelectionController gunsSelectionController;
        private GunSelectScreenLocalizationController gunSelectScreenLocalizationController;

        [SerializeField] private Image powerBarImg;
        [SerializeField] private Image accurancyBarImg;
        [SerializeField] private Image weightBarImg;

        [SerializeField] private GameObject[] bulletGOs;
        [SerializeField] private Sprite[] barSprites;

        [Header("Gun texts")]
        [SerializeField] private TMP_Text weaponNameText;
        [SerializeField] private TMP_Text gunDescriptionText;
        [SerializeField] private TMP_Text gunCiteText;
        #endregion

        #region Unity API
        private void Awake()
        {
            gunsSelectionController = gameObject.GetComponent<GunsSelectionController>();
            gunSelectScreenLocalizationController = gameObject.GetComponent<GunSelectScreenLocalizationController>();
        }

        private void Start()
        {
            // Subscribed in Start, after Awake has found the selection controller.
            gunsSelectionController.OnGunFocused += onGunFocused;
        }
        #endregion

        #region Event Callbacks
        private void onGunFocused(WeaponBase focusedWeapon)
        {
            if (focusedWeapon == null)
            {
                Debug.LogWarning("Weapon object not available");
                return;
            }

            // Example: MaxAmmo 3 with 6 bullet objects shows the first three and hides the rest.
            initBulletsCount(focusedWeapon.MaxAmmo);

            // Attribute values index barSprites directly and must lie between 0 and
            // barSprites.Length - 1; the weight bar shows StabilityAttribute.
            powerBarImg.sprite = barSprites[focusedWeapon.PowerAttribute];
            accurancyBarImg.sprite = barSprites[focusedWeapon.AccurancyAttribute];
            weightBarImg.sprite = barSprites[focusedWeapon.StabilityAttribute];

            // The tag must have an entry in the gun text resources; the character screen's gun tab
            // uses the same lookup by tag.
            GunsTextResources.GunTextResources resource = gunSelectScreenLocalizationController.GetGunsTextResources().GetGunTextResourcesByTag(focusedWeapon.Tag);

            weaponNameText.text = resource.GunNameText;
            gunCiteText.text = resource.GunCiteText;
            gunDescriptionText.text = resource.GunDescriptionText;
        }
        #endregion

        #region Class API
        private void initBulletsCount(int bulletsCount)
        {
            for (int i = 0; i < bulletGOs.Length; i++)
            {
                bulletGOs[i].SetActive(i < bulletsCount);
            }
        }
        #endregion
    }
}
