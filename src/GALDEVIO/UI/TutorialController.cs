/*
 * Shows one tutorial panel at a time, using an inspector map from tutorial state to TutorialItem.
 * On Start all panels are hidden, and each is set to keyboard or controller art to match the
 * connected input; a connection-change event switches them again. Start and action-request events
 * enable the mapped panel, while continue hides the current panel and shows the next one unless
 * the state is TutorialEnd.
 */
using System;
using System.Linq;
using GALDEVIO.UI.TriumphScreen;
using UnityEngine;
using static BattleArenaInputController;

namespace GALDEVIO.UI
{
    /// <summary>
    /// Main tutorial controller.
    /// </summary>
    public class TutorialController : MyBehaviour
    {
        [Serializable]
        private class TutorialItemMap
        {
            public BattleArenaInputController.BattleArenaTutorialState TutorialType;
            public TutorialItem CurrentTutorialItem;
        }
        
        [SerializeField]
        private TutorialItemMap[] tutorialItems = null;

        /// <summary>
        /// The one panel currently shown; null until a tutorial has been enabled.
        /// </summary>
        private TutorialItem currentTutorialEnabled;

        public override void Start()
        {
            base.Start();
            disableAllTutorials();
            // Runs after disableAllTutorials, so every panel is hidden but already shows the right
            // input art when first enabled.
            setupTutorialInputMethod(InputManager.Instance.ControllerConnected);
        }

        protected override void SubscribeForEvents()
        {
            this.Subscribe<TutorialStartsEvent>(onTutorialStart);
            this.Subscribe<TutorialContinueEvent>(onTutorialContinue);
            this.Subscribe<ActionTutorialRequestEvent>(onActionTutorialRequestEvent);
            this.Subscribe<InputControllerConnectionChangesEvent>(onInputMethodChange);
        }

        private void setupTutorialInputMethod(bool isControllerConnected)
        {
            if (isControllerConnected)
            {
                foreach (var tutorialItem in tutorialItems)
                {
                    tutorialItem.CurrentTutorialItem.SetControllerTutorial();
                }
            }
            else
            {
                foreach (var tutorialItem in tutorialItems)
                {
                    tutorialItem.CurrentTutorialItem.SetKeyboardTutorial();
                }
            }
        }

        private void onInputMethodChange(EventContextBase context)
        {
            // The cast uses as, so a context of another type yields null and the next line throws.
            InputControllerConnectionChangesContext ctx = context as InputControllerConnectionChangesContext;
            setupTutorialInputMethod(ctx.IsControllerConnected);
        }

        private void disableAllTutorials()
        {
            foreach (var tutorialItem in tutorialItems)
            {
                tutorialItem.CurrentTutorialItem.DisableTutorial();
            }
        }

        private void onActionTutorialRequestEvent(EventContextBase context)
        {
            // Action requests take the continue path, so the current panel is hidden before the
            // requested one is shown.
            onTutorialContinue(context);
        }

        private void onTutorialStart(EventContextBase context)
        {
            TutorialEventContext ctx = context as TutorialEventContext;
            
            enableTutorial(ctx);
        }

        private void onTutorialContinue(EventContextBase context)
        {
            TutorialEventContext ctx = context as TutorialEventContext;

            // Hiding the old panel first keeps at most one panel shown.
            if(currentTutorialEnabled != null)
            {
                currentTutorialEnabled.DisableTutorial();
            }
            // TutorialEnd only hides the current panel; no map entry is needed for it.
            if (ctx.CurrentState != BattleArenaTutorialState.TutorialEnd)
            {
                enableTutorial(ctx);
            }
            Debug.Log("Continue Tutorial");
            Debug.Log(ctx.CurrentState);
        }

        private void enableTutorial(TutorialEventContext context)
        {
            // First throws if no map entry matches the state; with duplicate entries the earliest
            // one wins.
            TutorialItem currentItem = tutorialItems.First(i => i.TutorialType == context.CurrentState).CurrentTutorialItem;
            currentItem.EnableTutorial();
            currentTutorialEnabled = currentItem;
        }
    }
}
