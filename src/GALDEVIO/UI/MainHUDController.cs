/*
 * Controls the main HUD's canvas group and which character's SpecificHUDHub is shown, reacting to
 * gameplay, input, battle, dialogue, tutorial and toggle events. Most handlers follow one pattern:
 * stop pending coroutines, optionally switch the specific HUD, show the group, then either keep it
 * up or flash it by fading out after hudFlashDelay. Fade handles are kept in fadingInCoroutine and
 * fadingOutCoroutine so enableHUD and disableHUD can stop a running fade before setting
 * visibility. isMainHudEnabledViaTutorial records whether the tutorial showed the HUD, so leaving
 * that tutorial step hides it only in that case.
 */
using System.Collections;
using System.Collections.Generic;

using CanvasGroupExtension;
using UnityEngine;

namespace GALDEVIO.UI
{
    public class MainHUDController : MyBehaviour
    {
        [Header("Specific huds")]
        [SerializeField]
        private SpecificHUDHub jacksHUD;

        [SerializeField]
        private SpecificHUDHub aceHUD;

        [SerializeField]
        private SpecificHUDHub queenHUD;

        [SerializeField]
        private SpecificHUDHub eldoradoHUD;

        [Space(10)]
        [SerializeField]
        private float hudFlashDelay;

        private SpecificHUDHub currentSpecificHUD;

        private CanvasGroup currentCanvasGroup;

        /// <summary>
        /// Set only by the tutorial HUD step and cleared by every other path that shows the HUD.
        /// </summary>
        private bool isMainHudEnabledViaTutorial;

        private Coroutine fadingInCoroutine;
        private Coroutine fadingOutCoroutine;

        public override void Awake()
        {
            base.Awake();

            currentCanvasGroup = gameObject.GetComponent<CanvasGroup>();
        }

        protected override void SubscribeForEvents()
        {
            this.Subscribe<UpdatePlayerHUD>(onHUDUpdate);
            this.Subscribe<ActorChangesEvent>(onActorChanges);
            this.Subscribe<BattleEndsEvent>(OnJackHUDForceEnable);
            this.Subscribe<FlashHUDEvent>(onFlashHUD);
            this.Subscribe<PlayerPrimaryWeaponAmmoChangesEvent>(onFlashHUD);

            this.Subscribe<InputDrawWeaponEvent>(onSetHUDVisible);
            this.Subscribe<InputHolsterWeaponEvent>(onStartHUDFadingOut);
            // Entering battle shows the HUD and fades it straight out over 0.1 seconds.
            this.Subscribe<BattleEnteredEvent>((EventContextBase e) => 
            {
                enableHUD();
                fadingOutCoroutine = FadingUtility.CanvasGroupFadingOut(this, currentCanvasGroup, 0.1f, () => fadingOutCoroutine = null);
            });
            this.Subscribe<ActionChangedEvent>(onActionChanged);
            this.Subscribe<ToggleTBControlsEvent>(onRadialToggled);

            this.Subscribe<ToggleUIComponentEvent>(onToggleMainHUD);

            // Dialogue hides the HUD without stopping fades, and the end of the dialogue shows it
            // again.
            this.Subscribe<DialogueStartEvent>((EventContextBase context) => { currentCanvasGroup.Disable();});
            this.Subscribe<DialogueEndsEvent>((EventContextBase context) => { currentCanvasGroup.Enable(); });
            this.Subscribe<TutorialStartsEvent>(onTutorialEnabled);
            this.Subscribe<TutorialContinueEvent>(onTutorialEnabled);
        }

        #region Evens Handling Methods

        private void onHUDUpdate(EventContextBase context)
        {
            // The event's HUD type is activated one frame later; nothing is shown or faded here.
            StartCoroutine(delayedJackHUDActivation((context as HUDTypeEventContext).HudType));
        }

        private void disableHUD()
        {
            // Any running fade is stopped first so it cannot keep changing alpha after the group
            // is hidden.
            if (fadingInCoroutine != null)
            {
                StopCoroutine(fadingInCoroutine);
            }
            if(fadingOutCoroutine != null)
            {
                StopCoroutine(fadingOutCoroutine);
            }

            currentCanvasGroup.Disable();
        }

        private void enableHUD()
        {
            if (fadingInCoroutine != null)
            {
                StopCoroutine(fadingInCoroutine);
            }
            if (fadingOutCoroutine != null)
            {
                StopCoroutine(fadingOutCoroutine);
            }

            currentCanvasGroup.Enable();
        }

        private IEnumerator delayedJackHUDActivation(PlayerActor.HUDType hudType)
        {
            // Defers the switch by one frame.
            yield return null;
            activateSpecificHUD(hudType);
        }

        public void OnJackHUDForceEnable(EventContextBase context)
        {
            // After a battle, the HUD recorded in GameControl is reactivated a frame later.
            StartCoroutine(delayedJackHUDActivation(GameControl.Instance.CurrentHud));
        }

        private void onActorChanges(EventContextBase context)
        {
            ActorEventContext actorContext = context as ActorEventContext;
            // Cancels a pending flash or delayed activation started on this component.
            StopAllCoroutines();

            // When the new actor has no HUD, a visible specific HUD is shown briefly and faded
            // out, and UnsetCurrentHud runs when the fade finishes. Nothing happens if no specific
            // HUD is active.
            if (actorContext.HUD == PlayerActor.HUDType.None)
            {
                if(currentSpecificHUD != null)
                {
                    enableHUD();
                    fadingOutCoroutine = FadingUtility.CanvasGroupFadingOut(this, currentCanvasGroup, 0.1f, UnsetCurrentHud);
                }
            }
            else
            {
                // Otherwise the actor's HUD is switched in and flashed.
                activateSpecificHUD(actorContext.HUD);
                enableHUD();

                isMainHudEnabledViaTutorial = false;
                StartCoroutine(hudFadingOut());
            }
        }

        private void activateSpecificHUD(PlayerActor.HUDType hudType)
        {
            // Skips reactivating the HUD already shown and ignores None, so None never clears the
            // current HUD here.
            if ((currentSpecificHUD != null && currentSpecificHUD.HUDType == hudType) || hudType == PlayerActor.HUDType.None)
            {
                return;
            }

            // All four hubs are hidden and stop forwarding events before the chosen one is filled
            // in.
            jacksHUD.DeactivateSpecificHUD();
            aceHUD.DeactivateSpecificHUD();
            queenHUD.DeactivateSpecificHUD();
            eldoradoHUD.DeactivateSpecificHUD();

            HUDDataEventContext context = new HUDDataEventContext(this) { HUD = hudType };
            // The context is raised as a data request and then passed to ActivateSpecificHUD,
            // which reads health, mana and ammo from it.
            this.Notify<HUDDataRequestEvent>(context);

            switch (hudType)
            {
                case PlayerActor.HUDType.Jack:
                    if (currentSpecificHUD != null)
                    {
                        currentSpecificHUD.DeactivateSpecificHUD();
                    }

                    jacksHUD.ActivateSpecificHUD(context);
                    currentSpecificHUD = jacksHUD;
                    break;
                case PlayerActor.HUDType.Ace:
                    if (currentSpecificHUD != null)
                    {
                        currentSpecificHUD.DeactivateSpecificHUD();
                    }

                    aceHUD.ActivateSpecificHUD(context);
                    currentSpecificHUD = aceHUD;
                    break;
                case PlayerActor.HUDType.Queen:
                    if (currentSpecificHUD != null)
                    {
                        currentSpecificHUD.DeactivateSpecificHUD();
                    }

                    queenHUD.ActivateSpecificHUD(context);
                    currentSpecificHUD = queenHUD;
                    break;
                case PlayerActor.HUDType.Eldorado:
                    if(currentSpecificHUD != null)
                    {
                        currentSpecificHUD.DeactivateSpecificHUD();
                    }

                    eldoradoHUD.ActivateSpecificHUD(context);
                    currentSpecificHUD = eldoradoHUD;
                    break;
                case PlayerActor.HUDType.None:
                    currentSpecificHUD = null;
                    break;
            }
        }

        private void onTutorialEnabled(EventContextBase context)
        {
            var tutorialContext = context as TutorialEventContext;
            // The HUD tutorial step shows the HUD without fading. Any other step hides it only if
            // the tutorial had shown it.
            if(tutorialContext.CurrentState == BattleArenaInputController.BattleArenaTutorialState.HUD)
            {
                StopAllCoroutines();
                enableHUD();
                isMainHudEnabledViaTutorial = true;
            }
            else
            {
                if(isMainHudEnabledViaTutorial)
                {
                    disableHUD();
                }
            }
        }


        private void onToggleMainHUD(EventContextBase context)
        {
            var ToggleEventContext = context as ToggleEventContext;
            if (ToggleEventContext.Info == ToggleEventContext.ToggleInfo.MainHUD)
            {
                // Acts only when alpha is not already at the requested end value.
                if (ToggleEventContext.Toggle && !Mathf.Approximately(currentCanvasGroup.alpha, 1f))
                {
                    // An animated toggle-on first hides the group, then fades it in over
                    // TimeToToggle.
                    if(ToggleEventContext.IsAnimating)
                    {
                        disableHUD();
                        fadingInCoroutine = FadingUtility.CanvasGroupFadingInTimed(this, currentCanvasGroup, ToggleEventContext.TimeToToggle, () => fadingInCoroutine = null);
                    }
                    else
                    {
                        enableHUD();
                        isMainHudEnabledViaTutorial = false;
                    }
                }
                else if (!ToggleEventContext.Toggle && !Mathf.Approximately(currentCanvasGroup.alpha, 0f))
                {
                    if (ToggleEventContext.IsAnimating)
                    {
                        // An animated toggle-off first shows the group, then fades it out over
                        // TimeToToggle.
                        enableHUD();
                        fadingOutCoroutine = FadingUtility.CanvasGroupFadingOutTimed(this, currentCanvasGroup, ToggleEventContext.TimeToToggle, () => fadingOutCoroutine = null);
                    }
                    else
                    {
                        disableHUD();
                    }
                }
            }
        }

        private void onRadialToggled(EventContextBase context)
        {
            // Opening the action wheel keeps the HUD up; closing it does nothing.
            if ((context as ActionWheelToggleEventContext).Toggle)
            {
                onSetHUDVisible(null);
            }
        }

        private void onActionChanged(EventContextBase context)
        {
            ActionChangedEventContext actionChangeContext = context as ActionChangedEventContext;

            switch (actionChangeContext.NewAction)
            {
                // These actions keep the HUD visible; any other action flashes it without
                // switching HUD.
                case TurnBasedControlComponent.ActionType.Shoot:
                case TurnBasedControlComponent.ActionType.Heal:
                case TurnBasedControlComponent.ActionType.Reload:
                    onSetHUDVisible(null);
                    break;
                default:
                    onFlashHUD(null);
                    break;
            }
        }

        private void onFlashHUD(EventContextBase context)
        {
            // This handler also receives primary ammo events. When the context is not a
            // HUDTypeEventContext the cast gives null, and the current HUD is kept.
            HUDTypeEventContext flashContext = context as HUDTypeEventContext;

            StopAllCoroutines();

            if (flashContext != null)
            {
                activateSpecificHUD(flashContext.HudType);
            }

            enableHUD();

            isMainHudEnabledViaTutorial = false;
            StartCoroutine(hudFadingOut());
        }

        /// <summary>
        /// Shows the HUD recorded in GameControl with no fade-out scheduled, so it stays until
        /// another event hides it.
        /// </summary>
        private void onSetHUDVisible(EventContextBase context)
        {
            StopAllCoroutines();

            activateSpecificHUD(GameControl.Instance.CurrentHud);
            enableHUD();

            isMainHudEnabledViaTutorial = false;
        }

        /// <summary>
        /// Holstering schedules the flash fade-out after hudFlashDelay.
        /// </summary>
        private void onStartHUDFadingOut(EventContextBase context)
        {
            StopAllCoroutines();
            StartCoroutine(hudFadingOut());
        }
        #endregion

        /// <summary>
        /// Hides the specific HUD and forgets it, so the next activation of any type is not
        /// skipped.
        /// </summary>
        public void UnsetCurrentHud()
        {
            if (currentSpecificHUD != null)
            {
                currentSpecificHUD.DeactivateSpecificHUD();
                currentSpecificHUD = null;
            }
        }

        private IEnumerator hudFadingOut()
        {
            float currentTime = 0f;
            // Time builds up in fixed steps: a delay of 1 with a fixed step of 0.02 waits 50
            // steps.
            while(currentTime < hudFlashDelay)
            {
                yield return new WaitForFixedUpdate();
                currentTime += Timeline.fixedDeltaTime;
            }

            enableHUD();
            fadingOutCoroutine = FadingUtility.CanvasGroupFadingOut(this, currentCanvasGroup, 0.1f, () => fadingOutCoroutine = null);
        }


    }
}
