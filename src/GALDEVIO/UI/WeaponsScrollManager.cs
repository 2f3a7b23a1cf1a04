/*
 * Builds and tracks the pages of the gun shop's scroll: one instantiated prefab and paginator item
 * per weapon, then a GunItem array whose indexes are used as page numbers. It fades the newly
 * selected item in and the previous one out, and clears all pages when the shop closes; Start
 * clears the scroll as well.
 */
using GALDEVIO.UI;
using UnityEngine;
using UnityEngine.UI.Extensions;

namespace GALDEVIO.UI
{
    public class WeaponsScrollManager : MonoBehaviour
    {
        [SerializeField]
        private GameObject gunItemPrefab;

        private GunShopScreenController gunShopController;
        private HorizontalScrollSnap scrollSnap;

        private GunItem[] gunItems;

        /// <summary>
        /// Page whose item was faded in last; UpdateGunItems fades it out on the next change.
        /// </summary>
        private int currentActiveGunID; 

        private void Awake()
        {
            gunShopController = gameObject.GetComponentInParent<GunShopScreenController>();
            scrollSnap = gameObject.GetComponent<HorizontalScrollSnap>();

            currentActiveGunID = 0;
        }

        private void Start()
        {
            RemoveAllWeapons();
        }

        public void AddWeapons(ColtWeapon[] weapons)
        {
            foreach(var weapon in weapons)
            {
                GameObject instantiatedItemGO = Instantiate(gunItemPrefab, Vector3.zero, Quaternion.identity);

                scrollSnap.AddChild(instantiatedItemGO, true);
                scrollSnap.AddPaginatorItem();
            }
        }

        public void Init()
        {
            currentActiveGunID = 0;
            // Collected after all AddWeapons calls so the array covers every page;
            // GetComponentsInChildren skips inactive objects by default.
            gunItems = gameObject.GetComponentsInChildren<GunItem>();

            // currentActiveGunID is reset to 0 first, so the item faded in here is the one faded
            // out on the first page change.
            gunShopController.SetInitialGun(currentActiveGunID);

            scrollSnap.InitLayout();
        }

        public void RemoveAllWeapons()
        {
            GameObject[] childItems;
            // Both the pages and the paginator items are destroyed, and gunItems is cleared, so
            // Init must run again before UpdateGunItems.
            scrollSnap.RemoveAllChildren(out childItems);

            foreach(var childItem in childItems)
            {
                Destroy(childItem);
            }

            scrollSnap.RemoveAllPaginatorItems(out childItems);
            foreach(var childItem in childItems)
            {
                Destroy(childItem);
            }

            gunItems = null;
        }

        public void UpdateGunItems(int newItemID, Sprite newGunSprite)
        {
            // If the new page equals the current one, the same item gets both triggers.
            gunItems[newItemID].PlayFadeInImgAnim();
            gunItems[currentActiveGunID].PlayFadeOutImgAnim();

            currentActiveGunID = newItemID;

            gunItems[newItemID].SetGunItemImg(newGunSprite);
        }

        public void SetInitialGun(
            int gunID,
            Sprite gunSprite
        )
        {
            gunItems[gunID].PlayFadeInImgAnim();
            gunItems[gunID].SetGunItemImg(gunSprite);
        }
    }
}
