/*
 * Shows two battle HUD counters, each with its own animator: turns until reinforcements and turns
 * left to survive. Battle entry decides which counters apply and sets their starting text, turn
 * ends update the text, and the public methods play the enable and disable animations. Disabling
 * waits in a coroutine until the animator reaches its disabled state and then deactivates the
 * counter's GameObject. Enabling stops any such pending coroutine first, so it cannot deactivate a
 * counter that has just been shown again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace GALDEVIO.UI
{
    public class TimersController : MyBehaviour
    {
        [SerializeField] private Animator reinforcementsAnim = null;
        [SerializeField] private Animator turnsCounterAnim = null;

        [SerializeField] private TMP_Text reinforcementsCountText = null;
        [SerializeField] private TMP_Text timeLeftCountText = null;
        
        private bool shouldEnableReinforcements = false;
        private bool shouldEnableTurnsCounter = false;

        private Coroutine reinforsmentsDisablingCoroutine = null;
        private Coroutine turnsCounterDisablingCoroutine = null;

        protected override void SubscribeForEvents()
        {
            this.Subscribe<TurnEndsEvent>(onTurnEnds);
            this.Subscribe<BattleEnteredEvent>(onBattleEntered);
            this.Subscribe<BattleEndsEvent>(onBattleEnds);
        }

        private void onBattleEntered(EventContextBase context)
        {
            BattleSystemHub system = context.Source as BattleSystemHub;
            // A result above -1 from GetNextReinforcements(0) means the reinforcements counter is
            // shown.
            shouldEnableReinforcements = system.GetNextReinforcements(0) > -1;
            // The turns counter applies only to battles that end by survival.
            shouldEnableTurnsCounter = system.EndType == BattleSystemHub.BattleEndEnum.Survival;
            setTimeLeftText(system.TurnCount);
            setReinforcementsTurnsLeftText(system.GetNextReinforcements(0));
        }

        private void onBattleEnds(EventContextBase context)
        {
            AnimateDisablingTimers();
        }

        private void onTurnEnds(EventContextBase context)
        {
            TurnsLeftEventContext turnsLeft = context as TurnsLeftEventContext;
            if (shouldEnableReinforcements == true)
            {
                setReinforcementsTurnsLeftText(turnsLeft.TurnsTillNextReinforcements);
                // Once the count reaches zero, the reinforcements counter hides itself through its
                // Disable trigger.
                if (turnsLeft.TurnsTillNextReinforcements <= 0)
                {
                    reinforcementsAnim.SetTrigger("Disable");
                }
            }
            if (shouldEnableTurnsCounter == true)
            {
                setTimeLeftText(turnsLeft.TurnsLeft);
            }
        }

        public void AnimateEnablingAvailableTimers()
        {
            if (shouldEnableReinforcements == true)
            {
                if (reinforsmentsDisablingCoroutine != null)
                {
                    StopCoroutine(reinforsmentsDisablingCoroutine);
                }
                // Reactivates the object that a finished disable switched off, then triggers the
                // enable animation.
                reinforcementsAnim.gameObject.SetActive(true);
                reinforcementsAnim.SetTrigger("Enable");
            }
            if (shouldEnableTurnsCounter == true)
            {
                if (turnsCounterDisablingCoroutine != null)
                {
                    StopCoroutine(turnsCounterDisablingCoroutine);
                }
                turnsCounterAnim.gameObject.SetActive(true);
                turnsCounterAnim.SetTrigger("Enable");
            }
        }

        public void AnimateDisablingTimers()
        {
            // Only counters in an "Enabled"-tagged state are animated out; any other counter is
            // left as it is.
            if (reinforcementsAnim.GetCurrentAnimatorStateInfo(0).IsTag("Enabled"))
            {
                if (reinforsmentsDisablingCoroutine != null)
                {
                    StopCoroutine(reinforsmentsDisablingCoroutine);
                }
                reinforcementsAnim.SetTrigger("Disable");
                reinforsmentsDisablingCoroutine = StartCoroutine(checkAnimDisabled(reinforcementsAnim,
                () =>
                {
                    reinforcementsAnim.gameObject.SetActive(false);
                    reinforsmentsDisablingCoroutine = null;
                }));
            }

            if (turnsCounterAnim.GetCurrentAnimatorStateInfo(0).IsTag("Enabled"))
            {
                if (turnsCounterDisablingCoroutine != null)
                {
                    StopCoroutine(turnsCounterDisablingCoroutine);
                }
                turnsCounterAnim.SetTrigger("Disable");
                turnsCounterDisablingCoroutine = StartCoroutine(checkAnimDisabled(turnsCounterAnim,
                () =>
                {
                    turnsCounterAnim.gameObject.SetActive(false);
                    turnsCounterDisablingCoroutine = null;
                }));
            }
        }

        /// <summary>
        /// Polls once per frame until layer 0's current state is named TimerDisabledAnim, then runs
        /// the callback.
        /// </summary>
        private IEnumerator checkAnimDisabled(Animator anim, System.Action onDisabled)
        {
            while (anim.GetCurrentAnimatorStateInfo(0).IsName("TimerDisabledAnim") == false)
            {
                yield return null;
            }
            if (onDisabled != null)
            {
                onDisabled();
            }
        }

        private void setTimeLeftText(int timesCount)
        {
            // For example, 3 becomes "3 turns".
            timeLeftCountText.text = string.Format("{0} turns", timesCount);
        }

        private void setReinforcementsTurnsLeftText(int turnsCount)
        {
            reinforcementsCountText.text = string.Format("{0} turns", turnsCount);
        }
    }
}
