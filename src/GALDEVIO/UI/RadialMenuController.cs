/*
 * Runs the radial action wheel. A toggle event either closes it or, unless it is already opening,
 * fills its items from the allowed actions and skills gathered through request events (skipped
 * while it is still closing) and starts the toggler's enabling. Once open, isRotating lets radial
 * position events smoothly turn the selector and tilt the content, and the item under the selector
 * becomes the focused one, reported through OnFocusedItemChanged. A confirm event fires the
 * focused item's select callback, announces an ActionChangedEvent and closes the wheel.
 */
using System;
using UnityEngine;
using System.Linq;
using GALDEVIO.UI.RadialMenu;

namespace GALDEVIO.UI
{
    public partial class RadialMenuController : MyBehaviour
    {
        #region Fields
        /// <summary>
        /// Smoothing time passed to every SmoothDampAngle call, limited to the range 0 to 1.
        /// </summary>
        [Range(0, 1)]
        [SerializeField] private float rotationSmoothTime;
        /// <summary>
        /// Scale applied to the target content rotation from getAngles before smoothing, which
        /// gives the tilt.
        /// </summary>
        [Range(0, 15)]
        [SerializeField] private float maxPerspectiveRotation;

        /// <summary>
        /// The arguments are the newly focused item, the previous one and the player returned by a
        /// RequestActorEvent.
        /// </summary>
        public Action<RadialMenuItem, RadialMenuItem, PlayerActor> OnFocusedItemChanged;
        
        private Vector3 currentContentRotation;
        private bool isRotating;
        private float currentSelectorAngle;
        /// <summary>
        /// SmoothDampAngle velocities; they must persist between position events for the damping to
        /// carry on.
        /// </summary>
        private float selectorRotationRefVelocity;
        private float contentRotationYRefVelocity;
        private float contentRotationXRefVelocity;
        /// <summary>
        /// The item under the selector; null until the wheel first focuses an item.
        /// </summary>
        private RadialMenuItem currentSelectedItem;

        private RadialMenuView radialMenuView;
        private RadialMenuToggler radialMenuToggler;
        #endregion

        #region Monobehaviour logic
        public override void Awake()
        {
            base.Awake();
            radialMenuView = gameObject.GetComponent<RadialMenuView>();
            radialMenuToggler = gameObject.GetComponent<RadialMenuToggler>();
        }
        #endregion

        public void DisableRadialMenu()
        {
            // Calls both components directly, without the isRotating reset and the completion
            // callback that startDisablingRadialMenu uses.
            radialMenuView.DisableRadialMenu();
            radialMenuToggler.DisableRadialMenu();
        }

        #region Handling input
        protected override void SubscribeForEvents()
        {
            Subscribe<ToggleTBControlsEvent>(onToggleRadial);
            Subscribe<InputConfirmActionEvent>(onConfirmRadialMenuItem);
            Subscribe<RadialMenuPositionEvent>(onRadialMenuPositionChanged);
        }

        private void onToggleRadial(EventContextBase context)
        {
            ActionWheelToggleEventContext newContext = context as ActionWheelToggleEventContext;
            // Toggle true opens the wheel; false closes it.
            if (newContext.Toggle)
            { startEnablingRadialMenu(); }
            else
            { startDisablingRadialMenu(); }
        }

        private void startDisablingRadialMenu()
        {
            // Cleared first, so position events that arrive while the wheel closes no longer turn
            // the selector.
            isRotating = false;
            radialMenuView.SetSelectorActive(false, 0, Vector3.zero);
            radialMenuToggler.StartDisablingRadialMenu(onDisabledRadialMenu);
        }

        private void startEnablingRadialMenu()
        {
            // Ignores a second open request while one is in progress.
            if (radialMenuToggler.IsEnabling)
            { return; }

            // If the wheel is still closing, the items are not rebuilt and the enabling simply
            // restarts on the existing items.
            if (!radialMenuToggler.IsDisabling)
            {
                var allowedActionsContext = new AllowedActionsRequestEventContext(this);
                // Both contexts are read right after their Notify calls, so the handlers fill them
                // during the call.
                Notify<AllowedActionsRequestEvent>(allowedActionsContext);

                var actionsRequestContext = new ActionsRequestEventContext(this);
                Notify<ActionsRequestEvent>(actionsRequestContext);
                var availableSkills = allowedActionsContext.GetAvailableSkills();
                var availableActions = actionsRequestContext.GetAvailableActions(this);
                // Actions fill the first slots and skills follow; with 3 actions and 2 skills,
                // slots 0 to 2 get the actions and slots 3 and 4 get skills 0 and 1.
                var items = radialMenuView.SetupRadialMenuItems(availableActions.Length + availableSkills.Length);

                // Only the first action of each of these types is configured, and this happens
                // before the item loop below passes the actions to SetupItemContent.
                var interactObjectAction = availableActions.FirstOrDefault(a => a.GetActionType == TurnBasedControlComponent.ActionType.InteractObject);
                if (interactObjectAction != null)
                { (interactObjectAction as InteractObjectAction).SetupInteractObject(allowedActionsContext.InteractObject); }

                var reloadAction = availableActions.FirstOrDefault(a => a.GetActionType == TurnBasedControlComponent.ActionType.Reload);
                if (reloadAction != null)
                {
                    (reloadAction as ReloadAction).SetActiveSprite = allowedActionsContext.ReloadEnabledSprite;
                    (reloadAction as ReloadAction).SetInactiveSprite = allowedActionsContext.ReloadDisabledSprite;
                }

                var primaryShootAction = availableActions.FirstOrDefault(a => a.GetActionType == TurnBasedControlComponent.ActionType.Shoot);
                if (primaryShootAction != null)
                {
                    primaryShootAction.SetActiveSprite = allowedActionsContext.PrimaryWeapon.PrimaryShootActiveSprite;
                    primaryShootAction.SetInactiveSprite = allowedActionsContext.PrimaryWeapon.PrimaryShootInactiveSprite;
                }

                // Both shoot actions take their sprites from PrimaryWeapon.
                var secondaryShootAction = availableActions.FirstOrDefault(a => a.GetActionType == TurnBasedControlComponent.ActionType.SecondaryShoot);
                if (secondaryShootAction != null)
                {
                    secondaryShootAction.SetActiveSprite = allowedActionsContext.PrimaryWeapon.SecondaryShootActiveSprite;
                    secondaryShootAction.SetInactiveSprite = allowedActionsContext.PrimaryWeapon.SecondaryShootInactiveSprite;
                }

                for (int i = 0; i < availableActions.Length; i++)
                {
                    // Every action item receives the melee attack sprite; skill items receive
                    // null.
                    items[i].SetupItemContent(availableActions[i], availableActions[i].IsActive(this), allowedActionsContext.MeleeAttackSprite);
                }

                for (int i = availableActions.Length; i < availableActions.Length + availableSkills.Length; i++)
                {
                    // A new RequestActorEvent is sent for each skill to get the player that
                    // CanUseSkill checks.
                    var requestActorContext = new RequestActorEventContext(this);
                    Notify<RequestActorEvent>(requestActorContext);

                    bool canUseSkill = availableSkills[i - availableActions.Length].CanUseSkill(requestActorContext.Player);
                    items[i].SetupItemContent(availableSkills[i - availableActions.Length], canUseSkill, null);
                }
            }

            // Reached both after a rebuild and when a close is interrupted.
            radialMenuToggler.StartEnablingRadialMenu(onEnabledRadialMenu);
        }

        private void onEnabledRadialMenu()
        {
            isRotating = true;
            // The direction (0, 1) sets the starting selector angle and content rotation before
            // any position input arrives.
            getAngles(new Vector2(0, 1), out currentSelectorAngle, out currentContentRotation);
            radialMenuView.SetSelectorActive(true, currentSelectorAngle, currentContentRotation);
            updateFocusedItem(currentSelectorAngle);
            radialMenuView.SetTextsActive(true);
        }

        private void onDisabledRadialMenu()
        {
            // Passed as the toggler's completion callback when the wheel closes.
            radialMenuView.DisableRadialItems();
            radialMenuView.SetTextsActive(false);
        }

        private void onRadialMenuPositionChanged(EventContextBase context)
        {
            if (isRotating)
            {
                var newContext = context as RadialMenuPositionEventContext;
                float targetRotationAngle;
                Vector3 targetContentRotation;

                getAngles(newContext.RadialPosition, out targetRotationAngle, out targetContentRotation);

                // Each tilt axis is smoothed separately toward the target scaled by
                // maxPerspectiveRotation.
                currentContentRotation.x = Mathf.SmoothDampAngle(currentContentRotation.x, targetContentRotation.x * maxPerspectiveRotation, ref contentRotationXRefVelocity, rotationSmoothTime);
                currentContentRotation.y = Mathf.SmoothDampAngle(currentContentRotation.y, targetContentRotation.y * maxPerspectiveRotation, ref contentRotationYRefVelocity, rotationSmoothTime);

                // % keeps the sign of its left operand, so a negative result is shifted into 0 to
                // 360 on the next line; for example, -30 becomes 330 and 370 becomes 10.
                currentSelectorAngle = Mathf.SmoothDampAngle(currentSelectorAngle, targetRotationAngle, ref selectorRotationRefVelocity, rotationSmoothTime) % 360;
                currentSelectorAngle = currentSelectorAngle < 0 ? 360 + currentSelectorAngle : currentSelectorAngle;

                radialMenuView.SetSelectorTransformAngle(currentSelectorAngle);
                radialMenuView.SetContentTransformRotation(currentContentRotation);

                updateFocusedItem(currentSelectorAngle);
            }
        }

        private void updateFocusedItem(float selectorAngle)
        {
            var focusedItem = radialMenuView.GetFocusedItem(selectorAngle);

            // The player is requested only when a listener exists, but the stored item changes
            // either way.
            if (!focusedItem.Equals(currentSelectedItem))
            {
                if (OnFocusedItemChanged != null)
                {
                    var context = new RequestActorEventContext(this);
                    Notify<RequestActorEvent>(context);
                    OnFocusedItemChanged(focusedItem, currentSelectedItem, context.Player);
                }

                currentSelectedItem = focusedItem;
            }
        }

        private void onConfirmRadialMenuItem(EventContextBase context)
        {
            // Nothing happens unless an item is focused and reports itself selectable.
            if (currentSelectedItem != null && currentSelectedItem.IsSelectable)
            {
                IRadialMenuItem menuItem = currentSelectedItem.GetRadialMenuItem();
                menuItem.GetOnSelectItemCallback.TriggerOnSelectEvent(this);
                // The item's action type is passed as both the previous and the new type.
                Notify<ActionChangedEvent>(new ActionChangedEventContext(this, menuItem.GetActionType, menuItem.GetActionType, menuItem));
                // Closing after a confirmation also stops rotation.
                startDisablingRadialMenu();
            }
        }
        #endregion
    }
}
