/*
 * Shows button hint icons for the selected battle action and runs the hold-to-end-turn progress
 * circle. When the action changes, the tips shown so far are hidden and those listed by the new
 * radial item are shown. Battle entry, cancel, confirm and the radial toggle hide the tips. Every
 * handler does nothing while this GameObject is inactive. Holding the end-turn input fills the
 * circle over endTurnTimeTreshold seconds, and EndTurnPressedEvent is sent if the button is still
 * down when the circle fills.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace GALDEVIO.UI
{
    public class SelectedActionButtonTipsController : MyBehaviour
    {
        [SerializeField] private Image endTurnCircleImg = null;
        /// <summary>
        /// Seconds the end-turn input must be held before the turn ends.
        /// </summary>
        [SerializeField] private float endTurnTimeTreshold;
        [Space(10.0f)]
        [SerializeField] private ButtonTip[] buttonTips = null;

        /// <summary>
        /// The tips that disableCurrentEnabledTips hides. It is seeded in Awake with every
        /// configured tip, so the first hide turns them all off.
        /// </summary>
        private List<ButtonTip> currentEnabledTips = new List<ButtonTip>();

        public override void Awake()
        {
            base.Awake();

            currentEnabledTips.AddRange(buttonTips);
        }

        protected override void SubscribeForEvents()
        {
            this.Subscribe<ActionChangedEvent>(onActionChanged);
            this.Subscribe<BattleEnteredEvent>(onBattleEntered);
            this.Subscribe<ActionCancelEvent>(onBattleEntered);
            this.Subscribe<ActionConfirmedEvent>(onBattleEntered);
            this.Subscribe<ToggleTBControlsEvent>(onToggleRadial);
            this.Subscribe<InputEndTurnEvent>(onEndTurnInput);
        }

        private void onToggleRadial(EventContextBase context)
        {
            if (gameObject.activeSelf)
            {
                disableCurrentEnabledTips();
            }
        }

        private void onEndTurnInput(EventContextBase context)
        {
            if (gameObject.activeSelf)
            {
                // Stops any earlier fill, so a new press restarts it from zero.
                StopAllCoroutines();
                // Depends on the enum's declared order: the fill starts only for arena states
                // strictly between NoActionSelected and ShowingConstraints.
                if (BattleArenaInputController.Instance.ArenaState > BattleArenaInputController.BattleArenaGUIState.NoActionSelected
                    && BattleArenaInputController.Instance.ArenaState < BattleArenaInputController.BattleArenaGUIState.ShowingConstraints)
                {
                    Debug.Log(BattleArenaInputController.Instance.ArenaState.ToString() + " during turn skip.");
                    // The coroutine rereads IsDown on this context every frame to tell whether the
                    // button is still held.
                    StartCoroutine(fillingEndTurnProcess(context as InputHoldButtonEventContext));
                }
            }
        }

        private void onActionChanged(EventContextBase context)
        {
            if (gameObject.activeSelf)
            {
                ActionChangedEventContext actionContext = context as ActionChangedEventContext;
                ButtonTips[] tipsToEnable = actionContext.CurrentRadialItem.GetButtonTips;
                disableCurrentEnabledTips();
                enableTips(tipsToEnable);
            }
        }

        private void onBattleEntered(EventContextBase context)
        {
            if (gameObject.activeSelf)
            {
                endTurnCircleImg.fillAmount = 0.0f;
                disableCurrentEnabledTips();
            }
        }

        private void enableTips(ButtonTips[] tipsToEnable)
        {
            foreach (ButtonTips tip in tipsToEnable)
            {
                // Maps each requested tip type to its configured entry. LINQ's First throws if no
                // entry in buttonTips has that type.
                ButtonTip buttonTip = buttonTips.First(t => t.buttonTipType == tip);
                buttonTip.buttonTipGO.SetActive(true);
                currentEnabledTips.Add(buttonTip);
            }
        }

        private void disableCurrentEnabledTips()
        {
            foreach (ButtonTip tip in currentEnabledTips)
            {
                tip.buttonTipGO.SetActive(false);
            }
        }

        private IEnumerator fillingEndTurnProcess(InputHoldButtonEventContext context)
        {
            float currentHoldTime = 0.0f;

            while (context.IsDown == true)
            {
                yield return new WaitForEndOfFrame();
                currentHoldTime += Time.deltaTime;
                // With a threshold of 2 s, holding for 1 s shows half a circle. Releasing the
                // button ends the loop early.
                endTurnCircleImg.fillAmount = currentHoldTime / endTurnTimeTreshold;

                if (currentHoldTime >= endTurnTimeTreshold)
                {
                    break;
                }
            }

            // The button is still down here only when the hold outlasted the threshold, so an
            // early release sends no event.
            if (context.IsDown == true)
            {
                Notify<EndTurnPressedEvent>(new EventContextBase(this));
            }

            // The circle empties whether or not the turn ended.
            endTurnCircleImg.fillAmount = 0.0f;
        }

        [System.Serializable]
        private class ButtonTip
        {
            public ButtonTips buttonTipType;
            public GameObject buttonTipGO = null;
        }
    }
}
