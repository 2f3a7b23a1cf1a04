/*
 * Shows the defeat screen when ShowDefeatScreenEvent arrives and turns the player's choice into
 * one of three events. Opening the screen saves the current view mode, switches to SummaryScreen,
 * shows the canvas group, enables the buttons and picks a random death quote. Each public button
 * handler first hides the screen, restoring the saved mode and disabling the buttons, and only
 * then notifies its event, so listeners already see the earlier view mode.
 */
using GALDEVIO.Localization;

using UnityEngine;
using CanvasGroupExtension;

namespace GALDEVIO.UI
{
    public class DefeatScreenController : MyBehaviour 
    {
        private CanvasGroup currentCanvasGroup;

        private DefeatScreenLocalizationController localizationController;
        private ScreenButtonsManagerBase buttonsManager;

        private GUIControl.GameViewMode previousViewMode;

        public override void Awake()
        {
            base.Awake();

            this.currentCanvasGroup = gameObject.GetComponent<CanvasGroup>();
            this.localizationController = gameObject.GetComponent<DefeatScreenLocalizationController>();
            this.buttonsManager = gameObject.GetComponentInChildren<ScreenButtonsManagerBase>();
        }

        public override void Start()
        {
            base.Start();

            // Hidden at start; only ShowDefeatScreenEvent shows it.
            CanvasGroupExtension.CanvasGroupExtension.Disable(currentCanvasGroup);
        }

        protected override void SubscribeForEvents()
        {
            Subscribe<ShowDefeatScreenEvent>(onScreenEnable, false);
        }

        private void onScreenEnable(EventContextBase context)
        {
            // Saved so that disableScreen can return to whatever mode was active before the defeat
            // screen.
            previousViewMode = UIControll.instance.ViewMode;
            UIControll.instance.ViewMode = GUIControl.GameViewMode.SummaryScreen;

            CanvasGroupExtension.CanvasGroupExtension.Enable(currentCanvasGroup);
            // The buttons are active only while the screen is shown; disableScreen turns them off
            // again.
            buttonsManager.EnableButtonsActivity();
            localizationController.SetRandomDeathQuote();
        }

        private void disableScreen()
        {
            UIControll.instance.ViewMode = previousViewMode;

            CanvasGroupExtension.CanvasGroupExtension.Disable(currentCanvasGroup);
            buttonsManager.DisableButtonsActivity();
        }


        /// <summary>
        /// Each button handler keeps the same order, closing the screen first and notifying second;
        /// any new button handler needs the same order.
        /// </summary>
        public void OnRetryPressed()
        {
            disableScreen();
            Notify<OnDefeatRetryEvent>(new EventContextBase(this), false);
        }

        public void OnRestart()
        {
            disableScreen();
            Notify<OnRestartLevelDefeatScreenEvent>(new EventContextBase(this), false);
        }

        public void OnQuitToMenu()
        {
            disableScreen();
            Notify<OnExitToMainMenuEvent>(new EventContextBase(this), false);
        }
    }

}
