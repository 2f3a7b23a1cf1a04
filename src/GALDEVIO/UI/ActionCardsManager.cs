/*
 * Drives two action cards from battle events. Action-point updates set how many cards are normal
 * or locked, an action change hovers as many cards as the chosen action costs, and closing the
 * wheel or cancelling clears hovers. Card 0 is spent first, so it is locked first and hovered
 * first. When a second card starts hovering while the first is already animating, a coroutine
 * waits for the first card's loop to come round before starting the second, keeping both in step.
 * Each Set method, apart from a zero-cost hover, first stops that coroutine and restores the
 * animation speed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GALDEVIO.UI
{
    public class ActionCardsManager: MyBehaviour
    {
        [SerializeField]
        private Animator[] hoverCardAnims;

        [SerializeField]
        private ActionCardController[] actionCards;

        public enum ActionCardState
        {
            LOCKED, NORMAL, HOVERED
        }

        public override void Start()
        {
            base.Start();

            // Card i gets order i, so card 0 becomes the last sibling and card 1 the first.
            for(int i = 0; i < actionCards.Length; i++)
            {
                actionCards[i].EnableNormalCard(i);
            }
        }

        protected override void SubscribeForEvents()
        {
            Subscribe<UpdateAPEvent>(onAPUpdated);
            Subscribe<ActionChangedEvent>(onActionChanged);
            Subscribe<ToggleTBControlsEvent>(onToggleRadial);
            Subscribe<ActionCancelEvent>(onDisableHoveredCards);
        }

        private void onToggleRadial(EventContextBase context)
        {
            // Only a closing of the wheel (Toggle false) clears hovers; opening it leaves the
            // cards as they are.
            bool toggle = (context as ActionWheelToggleEventContext).Toggle;

            if(!toggle)
            {
                onDisableHoveredCards(null);
            }
        }

        private void onDisableHoveredCards(EventContextBase context)
        {
            Debug.Log("DIsabling hovers");
            disableHovers();
        }

        private void onActionChanged(EventContextBase context)
        {
            var ctx = context as ActionChangedEventContext;

            int apCost = ctx.CurrentRadialItem.GetActionPointsCost;
            SetCardsHovered(apCost);
        }

        private void onAPUpdated(EventContextBase context)
        {
            var actionPointsValue = (context as APEventContext).ApCount;

            SetCardsNormal(actionPointsValue);
            // The two cards are split between normal and locked by the remaining points. With 1
            // point, card 1 turns normal and card 0 is locked; with 0, both lock; with 2, both
            // turn normal and the locked count is 0, which changes nothing.
            SetCardsLocked(2 - actionPointsValue);
        }

        public void SetCardsLocked(int count)
        {
            resetWaitAnims();

            if(count == 1)
            {
                actionCards[0].EnableLockedCard(0);
            }
            else if(count == 2)
            {
                actionCards[0].EnableLockedCard(0);
                actionCards[1].EnableLockedCard(1);
            }
        }

        public void SetCardsNormal(int count)
        {
            resetWaitAnims();

            if(count == 1)
            {
                actionCards[1].EnableNormalCard(0);
            }
            else if(count == 2)
            {
                actionCards[0].EnableNormalCard(0);
                actionCards[1].EnableNormalCard(1);
            }
        }

        /// <summary>
        /// Returns each hovered card to normal and leaves locked or normal cards untouched; the
        /// order value differs per branch, so the resulting sibling order depends on which cards
        /// were hovered.
        /// </summary>
        private void disableHovers()
        {
            if(
                actionCards[0].GetCurrentCardState == ActionCardState.HOVERED &&
                actionCards[1].GetCurrentCardState == ActionCardState.HOVERED
            )
            {
                actionCards[0].EnableNormalCard(0);
                actionCards[1].EnableNormalCard(0);
            }
            else if(actionCards[0].GetCurrentCardState == ActionCardState.HOVERED)
            {
                actionCards[0].EnableNormalCard(1);
            }
            else if(actionCards[1].GetCurrentCardState == ActionCardState.HOVERED)
            {
                actionCards[1].EnableNormalCard(0);
            }
        }

        public void SetCardsHovered(int count)
        {
            // A zero-cost action hovers nothing and, since it returns before resetWaitAnims,
            // leaves any sync coroutine running.
            if(count == 0) return;

            resetWaitAnims();

            if(count == 1)
            {
                // With a cost of 1 the first unlocked card is hovered: card 0 if it is not locked,
                // otherwise card 1. When card 0 takes the hover, a hover left on card 1 is
                // returned to normal.
                if(actionCards[0].GetCurrentCardState != ActionCardState.LOCKED)
                {
                    if(actionCards[0].GetCurrentCardState != ActionCardState.HOVERED)
                    {
                        actionCards[0].EnableHoveredCard(0);
                        playCardHoveredAnim(hoverCardAnims[0], 0f);
                    }
                    
                    if(actionCards[1].GetCurrentCardState == ActionCardState.HOVERED)
                    {
                        actionCards[1].EnableNormalCard(1);
                    }
                }
                else
                {
                    actionCards[1].EnableHoveredCard(0);
                    playCardHoveredAnim(hoverCardAnims[1], 0f);
                }
            }
            else if(actionCards[0].GetCurrentCardState == ActionCardState.HOVERED)
            {
                // Cost of 2 with card 0 already hovering: card 1 is not started at once but handed
                // to hoverAnimSync so it joins card 0's loop in step.
                if(
                    actionCards[0].GetCurrentCardState == ActionCardState.HOVERED &&
                    actionCards[1].GetCurrentCardState != ActionCardState.HOVERED
                )
                {
                    StartCoroutine(
                        hoverAnimSync(
                            hoverCardAnims[0],
                            hoverCardAnims[1],
                            actionCards[1]
                        )
                    );
                }   
            }
            else
            {
                // Otherwise every card is hovered and its animation restarted from time 0
                // together.
                for(int i = 0; i < actionCards.Length; i++)
                {
                    actionCards[i].EnableHoveredCard(i);
                    playCardHoveredAnim(hoverCardAnims[i], 0f);
                }
            }
        }

        /// <summary>
        /// Runs as a coroutine started only from SetCardsHovered and stopped by resetWaitAnims.
        /// </summary>
        IEnumerator hoverAnimSync(
            Animator animToWaitFor,
            Animator animToBeSynced,
            ActionCardController cardToBeSynced
        )
        {
            // The fractional part of the normalized time is the position inside the current loop:
            // 2.3 gives 0.3.
            var normalizedTime = animToWaitFor
                .GetCurrentAnimatorStateInfo(0)
                .normalizedTime % 1;

            // The sign of AnimSpeed follows which half of the loop the first card is in: at 0.3 it
            // is set to -1.5, at 0.7 to 1.5.
            if(normalizedTime <= 0.5f)
            {
                animToWaitFor.SetFloat("AnimSpeed", -1.5f);
            }
            else
            {
                animToWaitFor.SetFloat("AnimSpeed", 1.5f);
            }

            while(true)
            {
                // Checks once per frame, at the end of the frame, until the loop position is at or
                // below 0.1; otherwise it ends only when stopped from outside, as by
                // resetWaitAnims.
                yield return new WaitForEndOfFrame();

                normalizedTime = animToWaitFor.GetCurrentAnimatorStateInfo(0).normalizedTime % 1;
                if(normalizedTime <= 0.1f)
                {
                    cardToBeSynced.EnableHoveredCard(1);
                    // The second card starts at the first card's current loop position so both
                    // play in step, and AnimSpeed goes back to 1.
                    playCardHoveredAnim(animToBeSynced, normalizedTime);
                    animToWaitFor.SetFloat("AnimSpeed", 1.0f);

                    break;
                }
            }
        }

        private void resetWaitAnims()
        {
            // Stopping coroutines before restoring AnimSpeed keeps a cancelled hoverAnimSync from
            // leaving the first card's animator at ±1.5.
            StopAllCoroutines();

            if(hoverCardAnims[0].gameObject.activeSelf)
            {
                hoverCardAnims[0].SetFloat("AnimSpeed", 1.0f);
            }
        }

        private void playCardHoveredAnim(
            Animator cardAnim,
            float normalizedTime
        )
        {
            // Jumps the state on layer 0 to the given normalized time, so a card already in this
            // state is restarted from that point.
            cardAnim.Play("HoveredCardAnim", 0, normalizedTime);
        }
    }
}
