using UnityEngine;
using UnityEngine.UI;

namespace GALDEVIO.UI.RadialMenu
{
    /// <summary>
    /// Radial menu item.
    /// Please note that it's important to rule out new radial items rotation so all player's radials have the same radial items layout.
    /// </summary>
    public class RadialMenuItem : MonoBehaviour
    {
        /// <summary>
        /// Starts false, but InitializeItem sets it true so the DisableHover call that follows it
        /// actually runs and hides the blood hover and resets the scale.
        /// </summary>
        bool isHovered = false;
        GameObject bloodHoverGO;

        Vector3 lightRotation;
        Vector3 rotation;
        float rotationStep;
        
        Animator animator;

        protected Image iconImg;
        protected bool isActive;
        IRadialMenuItem radialItem;

        /// <summary>
        /// Get whether the action is selectable (it has enough ammo and/or blood to be used.)
        /// </summary>
        public bool IsSelectable { get { return isActive; } }

        /// <summary>
        /// Gets the rotation of the light circle when this item is hovered.
        /// </summary>
        public Vector3 GetLightRotation { get { return lightRotation; } }

        /// <summary>
        /// The prefab's child order is a rule: child 0 must be the blood hover object and child 1
        /// the icon Image.
        /// </summary>
        void Awake()
        {
            // Let's keep prefabs generic, cache the components we need instead of serializing them
            bloodHoverGO = transform.GetChild(0).gameObject;
            iconImg = transform.GetChild(1).gameObject.GetComponent<Image>();
            animator = gameObject.GetComponent<Animator>();
        }

        /// <summary>
        /// Initialise item hover state.
        /// </summary>
        public void InitializeItem(Vector3 lightRotation, Vector3 rotation, float rotationStep)
        {
            // This is set true on purpose so the DisableHover call after setup clears the hover
            // visuals instead of returning early.
            isHovered = true;
            this.rotation = rotation;
            this.rotationStep = rotationStep;
            this.lightRotation = lightRotation;
        }

        /// <summary>
        /// Public method that calls to enable items.
        /// </summary>
        public void ShowItem()
        {
            animator.Play("RadialMenuItemEnabling", 0, 0);
        }

        /// <summary>
        /// Shows the hover state anim.
        /// </summary>
        public void EnableHover()
        {
            // The guard makes repeated pointer-enter calls cost nothing and stops the Focus
            // trigger from being queued twice.
            if (isHovered == false)
            {
                bloodHoverGO.SetActive(true);

                // If menu item's stuck in a weird pointer enter and exit spam loop animation doesn't get disabled like it happens with the bolt, this will fix the issue
                // I'm leaving it here as that loop is still happening sometimes and I haven't managed to perfectly fix it
                if (animator.GetCurrentAnimatorStateInfo(0).IsTag("Focused") == false)
                    animator.SetTrigger("Focus");

                transform.localScale = new Vector2(1.1f, 1.1f); // This looks odd in the editor but works fine ingame so let's leave it for now
                isHovered = true;
            }
        }

        /// <summary>
        /// Hides the hover state of the radial menu item.
        /// </summary>
        public void DisableHover()
        {
            if (isHovered == true)
            {
                bloodHoverGO.SetActive(false);

                // DisableFocus is fired only while in a Focused state, so a left-over trigger
                // can't replay the focus out of sequence.
                if (animator.GetCurrentAnimatorStateInfo(0).IsTag("Focused") == true)
                    animator.SetTrigger("DisableFocus");

                transform.localScale = Vector2.one;
                isHovered = false;
            }
        }

        /// <summary>
        /// This method checks if an angle is contained in the space belonging to this item.
        /// </summary>
        public bool IsAngleInItemArea(float angle)
        {
            // This maps the item's z rotation into [0, 360), so -90 becomes 270.
            float itemAngle = (360 + rotation.z) % 360;
            // The modulo by (360 - step/2) makes angles just across the 0/360 seam count as close.
            // With a step of 90 and an item at 0, an angle of 350 gives 350 % 315 = 35, which is
            // under 45, so it is a hit.
            float angleDistance = Mathf.Abs(itemAngle - angle) % (360 - rotationStep / 2);

            if (angleDistance < rotationStep / 2)
                return true;

            return false;
        }

        /// <summary>
        /// Updates this item content, icon image sprite and active state.
        /// </summary>
        public void SetupItemContent(IRadialMenuItem radialMenuItemModel, bool isActive, Sprite meleeSprite = null)
        {
            // The melee icon doesn't depend on the active flag, and a null meleeSprite leaves the
            // icon with no sprite.
            this.isActive = isActive;
            radialItem = radialMenuItemModel;

            // Melee actions always use the sprite passed in; every other action picks its active
            // or inactive sprite from the model.
            if (radialMenuItemModel.GetActionType == TurnBasedControlComponent.ActionType.Melee)
                iconImg.sprite = meleeSprite;
            else
            {
                if (isActive)
                    iconImg.sprite = radialMenuItemModel.GetActiveSprite;
                else
                    iconImg.sprite = radialMenuItemModel.GetInactiveSprite;
            }
        }

        /// <summary>
        /// Gets the radial menu item containing the data of it.
        /// </summary>
        public IRadialMenuItem GetRadialMenuItem()
        {
            return radialItem;
        }
    }
}
