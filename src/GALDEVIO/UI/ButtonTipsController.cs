/*
 * Shows either the controller or the keyboard set of button tips, choosing at Start from the input
 * manager and again whenever a controller connects or disconnects. It also toggles groups of
 * objects by tag: a signal event carries a tag and a boolean, and every configured disjunction
 * with a matching tag shows one group and hides the other.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GALDEVIO.UI
{
    public class ButtonTipsController : MyBehaviour
    {
        /// <summary>
        /// One tag with two object groups kept in opposite active states: TagTrue follows the
        /// signal's value and TagFalse its negation.
        /// </summary>
        [Serializable]
        public class ButtonDisjunction
        {
            public string DisjunctionTag;
            public GameObject[] TagTrue;
            public GameObject[] TagFalse;
        }

        [SerializeField]
        private GameObject[] controllerButtonTipsContentGOs;
        [SerializeField]
        private GameObject[] keyboardButtonTipsContentGOs;

        [SerializeField]
        List<ButtonDisjunction> SignalDisjunctions;

        public override void Start()
        {
            base.Start();

            // Sets the initial tip set from the connection state at startup; later changes arrive
            // through onInputChange.
            setupButtonTips(InputManager.Instance.ControllerConnected);
        }

        private void setupButtonTips(
            bool isControllerConnected
        )
        {
            if(isControllerConnected)
            {
                enableControllerTips();
            }
            else
            {
                enableKeyboardTips();
            }
        }

        protected override void SubscribeForEvents()
        {
            Subscribe<InputControllerConnectionChangesEvent>(onInputChange);
            Subscribe<ButtonTipDisjunctSignalEvent>(onSignalDisjunct);
        }

        private void onSignalDisjunct(EventContextBase context)
        {
            var ctx = context as ButtonTipDisjunctSignalEventContext;

            // Every entry is checked with no early exit, so several entries sharing a tag all
            // apply.
            for(int i = 0; i < SignalDisjunctions.Count; i++)
            {
                // The tag match ignores case, so a signal tagged "Reload" matches a disjunction
                // tagged "reload".
                if(
                    string.Compare(
                        ctx.SignalTag,
                        SignalDisjunctions[i].DisjunctionTag,
                        true
                    ) == 0
                )
                {
                    var disjunction = SignalDisjunctions[i];

                    for(int j = 0; j < disjunction.TagTrue.Length; j++)
                    {
                        // With TagSetting true the TagTrue objects are shown and the TagFalse
                        // objects hidden; false does the reverse.
                        disjunction.TagTrue[j].SetActive(ctx.TagSetting);
                    }

                    for(int j = 0; j < disjunction.TagFalse.Length; j++)
                    {
                        disjunction.TagFalse[j].SetActive(!ctx.TagSetting);
                    }
                }
            }
        }

        private void onInputChange(EventContextBase context)
        {
            var ctx = context as InputControllerConnectionChangesContext;

            setupButtonTips(ctx.IsControllerConnected);
        }

        /// <summary>
        /// Activates every controller tip and deactivates every keyboard tip; enableKeyboardTips
        /// does the mirror image, so one set is visible and the other hidden.
        /// </summary>
        private void enableControllerTips()
        {
            foreach(var buttonTipGO in controllerButtonTipsContentGOs)
            {
                buttonTipGO.SetActive(true);
            }

            foreach(var buttonTipGO in keyboardButtonTipsContentGOs)
            {
                buttonTipGO.SetActive(false);
            }
        }

        private void enableKeyboardTips()
        {
            foreach(var buttonTipGO in controllerButtonTipsContentGOs)
            {
                buttonTipGO.SetActive(false);
            }

            foreach(var buttonTipGO in keyboardButtonTipsContentGOs)
            {
                buttonTipGO.SetActive(true);
            }
        }
    }
}
