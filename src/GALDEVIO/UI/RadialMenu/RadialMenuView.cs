/*
 * Builds and presents the radial menu. SetupRadialMenuItems spawns items evenly around a circle
 * and sizes the selector and light-circle wedges to one slot. PlayEnablingRadialItems reveals the
 * items one at a time, and GetFocusedItem maps a pointer angle to an item. When
 * RadialMenuController reports a focus change, the texts and the free-action, ammo, blood and cost
 * tabs are refreshed for the new item, and hover moves from the previous item to it. The items
 * array is shared by these methods; DisableRadialItems destroys and clears it.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GALDEVIO.UI.RadialMenu
{
    /// <summary>
    /// Controls the Radial Menu UI display, mainly setting the texts display, setting elements rotation.
    /// </summary>
    public class RadialMenuView : MonoBehaviour
    {
        /// <summary>
        /// Radius at which items are placed, measured from this transform's world position.
        /// </summary>
        [SerializeField] float itemsDistanceFromCenter;
        [SerializeField] GameObject itemPrefabGO;
        [SerializeField] Transform itemsParentTran;

        [SerializeField] Transform selectorTran;
        [SerializeField] Transform contentTran;
        [SerializeField] Image whiteSelectorOutlineImg;
        [SerializeField] Image lightCircleImg;

        [Header("RadialTexts")]
        [SerializeField] GameObject textsContentGO;

        [Space(5)]
        // Conditional tabs
        [SerializeField] GameObject freeActionTabGO;

        [SerializeField] TMP_Text actionNameText;
        [SerializeField] TMP_Text descriptionText;
        [SerializeField] TMP_Text damageText;

        [SerializeField] GameObject noAmmoTabGO;
        [SerializeField] BloodTabController replenishingBloodTab;
        /// <summary>
        /// Indexed by the actor's HUD type minus one. The cost tabs below use the same indexing.
        /// </summary>
        [SerializeField] GameObject[] notEnoughBloodTabGOs;
        [SerializeField] BloodTabController[] bloodCostTabs;

        [Header("Timing")]
        [SerializeField] float timeToEnableItems;
        /// <summary>
        /// Extra wait after the last item appears before reporting the reveal as finished.
        /// </summary>
        [SerializeField] float timeToEnableSelector;

        RadialMenuItem[] items;
        RadialMenuController radialMenuController;

        Coroutine enablingItemsCoroutine;
        
        void Awake()
        {
            radialMenuController =  gameObject.GetComponent<RadialMenuController>();
        }

        void Start()
        {
            // The controller reference cached in Awake is used here to subscribe to focus changes.
            radialMenuController.OnFocusedItemChanged += onFocusedItemChanged;
        }

        /// <summary>
        /// Sets the transform of the spinning selector angle.
        /// </summary>
        public void SetSelectorTransformAngle(float angle)
        {
            selectorTran.localRotation = Quaternion.Euler(new Vector3(0, 0, angle));
        }

        /// <summary>
        /// Sets the transform of the spinning selector rotation.
        /// </summary>
        public void SetContentTransformRotation(Vector3 rotation)
        {
            contentTran.rotation = Quaternion.Euler(rotation);
        }

        /// <summary>
        /// Disables the radial menu.
        /// </summary>
        public void DisableRadialMenu()
        {
            SetSelectorActive(false, 0, Vector3.zero);
            SetTextsActive(false);
        }

        void onFocusedItemChanged(RadialMenuItem currentItem, RadialMenuItem previousItem, PlayerActor actor)
        {
            IRadialMenuItem radialItem = currentItem.GetRadialMenuItem();

            actionNameText.text = radialItem.GetName;
            descriptionText.text = radialItem.GetDescription;
            setDamage(radialItem.GetDamage(actor));
            setReplenishesBlood(0);
            setFreeActionActive(radialItem.IsFreeAction);
            // Shown only for actions that need ammo and whose item was set up as not selectable.
            setNoAmmunitionActive(radialItem.IsAmmoRequested == true && currentItem.IsSelectable == false);
            // A zero cost never shows the tab. A cost of 3 with 2 blood shows it on the actor's
            // HUD.
            setNotEnoughBloodActive(radialItem.GetBloodCost != 0 && radialItem.GetBloodCost > actor.CurrentBlood, actor.RealHUD);
            setBloodCost(radialItem.GetBloodCost, actor.RealHUD);
            // Points the light circle at the wedge angle stored on the item during setup.
            lightCircleImg.transform.localRotation = Quaternion.Euler(currentItem.GetLightRotation);

            if (currentItem != null)
                currentItem.EnableHover();

            if (previousItem != null)
                previousItem.DisableHover();
        }

        public RadialMenuItem[] SetupRadialMenuItems(int itemsCount)
        {
            // The array is replaced. Destroying earlier item objects is left to
            // DisableRadialItems.
            items = new RadialMenuItem[itemsCount];

            // Return empty array if there are no items to spawn
            if (itemsCount == 0)
                return items;

            contentTran.rotation = Quaternion.Euler(Vector3.zero);
            // With 4 items the fill is 0.25, so each wedge covers 90 degrees.
            float filAmount = (1f / (float)itemsCount);
            lightCircleImg.fillAmount = whiteSelectorOutlineImg.fillAmount = filAmount;

            // Let's set up the items, the logic driving them being in charge of this class. 
            // There are many values repeated, we could call the class and make calls to its parameters instead of creating
            // them here again, but it would clutter too much the code. Rather, we keep everything separated here.
            float angle = (360 * filAmount);
            Quaternion selectorQuaternion = Quaternion.Euler(new Vector3(0, 0, angle / 2));

            // The selector outline covers one item's angle, so it's rotated by half of that angle
            whiteSelectorOutlineImg.transform.localRotation = selectorQuaternion;

            for (int i = 0; i < itemsCount; i++)
            {
                // Item i sits at 90 − angle·i degrees, starting at the top and going clockwise.
                // With 4 items that is 90, 0, −90 and −180: top, right, bottom, left.
                Vector2 newPosition = new Vector2(Mathf.Cos(Mathf.Deg2Rad * (-angle * i + 90)), Mathf.Sin(Mathf.Deg2Rad * (-angle * i + 90)));

                newPosition *= itemsDistanceFromCenter;
                newPosition += (Vector2)transform.position;

                GameObject itemGO = Instantiate(itemPrefabGO, newPosition, Quaternion.identity, itemsParentTran);
                itemGO.transform.position = newPosition;
                itemGO.transform.localRotation = Quaternion.Euler(Vector3.zero);
                // Local z is zeroed so every item lies flat on the parent's plane, whatever the
                // world offset was.
                itemGO.transform.localPosition = new Vector3(itemGO.transform.localPosition.x, itemGO.transform.localPosition.y, 0);
                // The component is added at runtime. It expects the prefab's first child to be the
                // hover object and the second to hold the icon Image.
                items[i] = itemGO.AddComponent<RadialMenuItem>();

                // For 4 items and i = 1, the light rotation is −45, the item rotation is −90 and
                // the step is 90.
                items[i].InitializeItem(new Vector3(0, 0, -angle * i + angle / 2),
                                                        new Vector3(0, 0, -angle * i),
                                                        angle);
                // InitializeItem leaves isHovered true, which lets this call actually hide the
                // hover object and reset the scale.
                items[i].DisableHover();
            }

            return items;
        }

        /// <summary>
        /// Plays the enabling radial items animation.
        /// </summary>
        public void PlayEnablingRadialItems(Action onFinished)
        {
            // Stopping the coroutines cancels an earlier reveal, and that reveal's finish action
            // is never called.
            StopAllCoroutines();
            enablingItemsCoroutine = StartCoroutine(enablingItems(onFinished));
        }

        IEnumerator enablingItems(Action onFinished)
        {
            // Per-item interval. For example, 0.6 s over 6 items gives one item every 0.1 s.
            float deltaTime = timeToEnableItems / items.Length;

            float timer = 0;

            for (int i = 0; i < items.Length;)
            {
                yield return new WaitForEndOfFrame();
                timer += Time.deltaTime;

                // At most one item is shown per frame. The timer resets to 0 afterwards, so any
                // time beyond the interval is dropped.
                if (timer < deltaTime)
                    continue;

                items[i].ShowItem();

                i++;
                timer = 0;
            }

            timer = 0;

            while (true)
            {
                yield return new WaitForEndOfFrame(); 
                timer += Time.deltaTime;

                if (timer >= timeToEnableSelector)
                    break;
            }

            // In the enabling flow this callback marks the items as finished, which lets
            // RadialEnablingState complete.
            if (onFinished != null)
                onFinished();

            enablingItemsCoroutine = null;
        }

        /// <summary>
        /// Sets the selector active, which is a dynamic element that spins depending on where the player is pointing with their mouse.
        /// </summary>
        public void SetSelectorActive(bool isActive, float currentSelectorAngle, Vector3 panelRotation)
        {
            // When the selector is hidden, the angle and rotation arguments are ignored.
            if (isActive == true)
            {
                SetSelectorTransformAngle(currentSelectorAngle);
                SetContentTransformRotation(panelRotation);
            }

            selectorTran.gameObject.SetActive(isActive);
            lightCircleImg.gameObject.SetActive(isActive);
        }

        /// <summary>
        /// Sets all the texts on the selector active.
        /// </summary>
        public void SetTextsActive(bool isActive)
        {
            textsContentGO.SetActive(isActive);
        }

        void setReplenishesBlood(int bloodCount)
        {
            replenishingBloodTab.gameObject.SetActive(false);
        }

        void setNotEnoughBloodActive(bool isActive, PlayerActor.HUDType hudType)
        {
            // At most one tab is shown, at index HUD type minus one. A HUD type of 0 matches no
            // index, so all tabs stay hidden.
            for (int i = 0; i < notEnoughBloodTabGOs.Length; i++)
                notEnoughBloodTabGOs[i].SetActive(isActive && i == ((int)hudType - 1));
        }

        void setDamage(int damage)
        {
            // Zero or negative damage hides the damage line.
            if (damage > 0)
            {
                damageText.gameObject.SetActive(true);
                damageText.text = "Damage " + damage;
            }
            else
            {
                damageText.gameObject.SetActive(false);
            }
        }

        void setBloodCost(int bloodCost, PlayerActor.HUDType hudType)
        {
            // Only the tab for the actor's HUD is shown and given the cost. A cost of 0 or less
            // hides every tab.
            if (bloodCost > 0)
            {
                for (int i = 0; i < bloodCostTabs.Length; i++)
                {
                    if (i == ((int)hudType - 1))
                    {
                        bloodCostTabs[i].gameObject.SetActive(true);
                        bloodCostTabs[i].SetBloodCost(bloodCost);
                    }
                    else
                    {
                        bloodCostTabs[i].gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                foreach (BloodTabController tab in bloodCostTabs)
                    tab.gameObject.SetActive(false);
            }
        }

        void setFreeActionActive(bool isActive)
        {
            freeActionTabGO.SetActive(isActive);
        }

        void setNoAmmunitionActive(bool isActive)
        {
            noAmmoTabGO.SetActive(isActive);
        }

        /// <summary>
        /// Returns the item pointing to the arrow in the radial menu.
        /// </summary>
        public RadialMenuItem GetFocusedItem(float mousePosAngle)
        {
            RadialMenuItem focusedItem = null;
            if (items != null)
            {
                // The loop does not stop at the first match, so where areas overlap the last
                // matching item wins. If nothing matches, or no items exist, the result is null.
                for (int i = 0; i < items.Length; i++)
                {
                    if (items[i].IsAngleInItemArea(mousePosAngle))
                        focusedItem = items[i];
                }
            }

            return focusedItem;
        }

        /// <summary>
        /// Disables the radial menu items.
        /// </summary>
        public void DisableRadialItems()
        {
            // Each item's whole GameObject is destroyed, not just its component.
            if (items != null)
            {
                for (int i = 0; i < items.Length; i++)
                    Destroy(items[i].gameObject);
            }

            items = null;
        }
    }
}
