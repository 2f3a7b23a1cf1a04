/*
 * Shows and hides the Triumph screen. On ShowSummaryScreenEvent it saves the UI view mode,
 * switches to the summary mode, raises OnScreenEnable for the animation and data controllers, and
 * selects the default button. Retry and Continue restore the saved mode, raise OnScreenDisable,
 * and then send their own event.
 */
using System;
using GALDEVIO.UI.TriumphScreen;
using CanvasGroupExtension;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace GALDEVIO.UI
{    
    /// <summary>
    /// Main controller for the Triumph screen (Victory Screen).
    /// </summary>
    public class TriumphScreenController : MyBehaviour
    {
        public const int MAX_TABLE_ITEMS_COUNT = 7;

        public Action OnScreenEnable;
        public Action OnScreenDisable;
        public ScreenButtonControllerBase DefaultButton;
        /// <summary>
        /// Assigned in Awake, so other components should read it in Start or later.
        /// </summary>
        public CanvasGroup CurrentCanvasGroup { get; private set; }

        private GUIControl.GameViewMode previousViewMode;

        public override void Awake()
        {
            base.Awake();
            CurrentCanvasGroup = gameObject.GetComponent<CanvasGroup>();
        }

        public override void Start()
        {
            base.Start();
            // The screen starts hidden and stays so until the summary event arrives.
            CurrentCanvasGroup.Disable();
        }

        protected override void SubscribeForEvents()
        {
            this.Subscribe<ShowSummaryScreenEvent>(onTriumphEnable);
        }

        private void onTriumphEnable(EventContextBase context)
        {
            // Saved so disableScreen can put the previous mode back when the player leaves the
            // screen.
            previousViewMode = UIControll.instance.ViewMode;
            UIControll.instance.ViewMode = GUIControl.GameViewMode.SummaryScreen;
            OnScreenEnable?.Invoke();

            if (DefaultButton != null)
            {
                // Selecting a button lets controller or keyboard navigation work at once without a
                // mouse click.
                EventSystem.current.SetSelectedGameObject(DefaultButton.gameObject);
            }
        }

        private void disableScreen()
        {
            UIControll.instance.ViewMode = previousViewMode;
            OnScreenDisable?.Invoke();
        }

        public void OnRetryPressed()
        {            
            // The screen is hidden and the mode restored before the event goes out, so listeners
            // see the game's previous view mode.
            disableScreen();
            this.Notify<OnDefeatRetryEvent>(new EventContextBase(this));
        }

        public void OnContinuePressed()
        {
            disableScreen();
            Debug.Log("Truimph continue pressed.");
            this.Notify<OnTriumphContinueEvent>(new EventContextBase(this));
        }
    }
}
