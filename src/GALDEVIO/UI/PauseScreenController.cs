/*
 * Opens and closes the pause menu in response to the pause and resume input events, and turns its
 * button presses into events for other screens. Opening saves the current view mode, enables the
 * buttons, sets whether the character screen button is usable, shows the canvas, asks for a blur
 * token and switches the view mode to PauseMenu. Closing hides the canvas, disables the buttons,
 * releases the token and restores the saved view mode. The requested blur value is stored so it
 * can be applied again through the IBlurTokenUser callback.
 */
using UnityEngine;
using static GUIControl;
using CanvasGroupExtension;

namespace GALDEVIO.UI
{
    public class PauseScreenController : MyBehaviour, IBlurTokenUser
    {
        #region Fields, Properties
        // Inspector
        [SerializeField] private ScreenTextButtonController CharacterScreenButton;

        // Components
        private CanvasGroup currentCanvasGroup;
        private BlurTokenController blurController;

        /// <summary>
        /// Blur amount this menu asks for; kept so OnUpdateUserBlurValue can apply it again.
        /// </summary>
        private float currentRequestedBlurValue;

        private GameViewMode previousViewMode;
        private ScreenButtonsManagerBase buttonsManager;
        #endregion

        #region Unity API
        public override void Awake()
        {
            base.Awake();

            currentCanvasGroup = gameObject.GetComponent<CanvasGroup>();
            blurController = gameObject.GetComponentInParent<BlurTokenController>();
            buttonsManager = gameObject.GetComponentInChildren<ScreenButtonsManagerBase>();
        }

        public override void Start()
        {
            base.Start();
            // Starts hidden; the menu only appears through the pause event.
            currentCanvasGroup.Disable();
        }
        #endregion

        #region Class specific
        protected override void SubscribeForEvents()
        {
            Subscribe<InputPauseMenuEvent>(onPauseEnable);
            Subscribe<InputResumeGameEvent>(onUnpause);
        }

        private void onPauseEnable(EventContextBase context)
        {
            openPauseMenu();
        }

        private void onUnpause(EventContextBase context)
        {
            disablePauseMenu();
        }

        private void openPauseMenu()
        {
            // Saved before the mode is changed below so disablePauseMenu can restore it; opening
            // again while already open would record PauseMenu as the mode to return to.
            previousViewMode = UIControll.instance.ViewMode;

            buttonsManager.EnableButtonsActivity();

            RequestSkillsEventContext requestSkills = new RequestSkillsEventContext(this);
            Notify<RequestSkillsEvent>(requestSkills);

            // Example: no path selected and 0 unassigned stars disables the button; either a
            // chosen path or at least one unassigned star enables it.
            CharacterScreenButton.SetEnabled(requestSkills.CurrentPath != SkillControl.SkillPath.Unselected || requestSkills.UnassignedStars > 0);

            currentCanvasGroup.Enable();
            // The token can be null; then no blur is applied now, but the requested value is still
            // stored for OnUpdateUserBlurValue.
            BlurringToken newToken = blurController.RequestToken(this);
            currentRequestedBlurValue = 1;

            if (newToken != null)
            {
                newToken.SetCameraBlur(1);
                Debug.Log("Radial menu is setting blur to 1.");
            }

            UIControll.instance.ViewMode = GameViewMode.PauseMenu;
        }

        private void disablePauseMenu()
        {
            currentCanvasGroup.Disable();
            buttonsManager.DisableButtonsActivity();

            blurController.ReleaseToken(this);
            Debug.Log("Releasing blur, Pause screen.");

            // Restores the view mode saved when the menu opened.
            UIControll.instance.ViewMode = previousViewMode;
        }
        #endregion

        #region Dials interface implementation
        void IBlurTokenUser.OnUpdateUserBlurValue()
        {
            // Requests a token again and, only if one is granted, applies the stored blur value.
            BlurringToken newToken = blurController.RequestToken(this);
            if (newToken != null)
            {
                newToken.SetCameraBlur(currentRequestedBlurValue);
                Debug.Log("Pause menu is setting blur to " + currentRequestedBlurValue.ToString("0.00"));
            }
        }

        /// <summary>
        /// Resume raises the same InputResumeGameEvent this component subscribes to, so the menu
        /// closes through onUnpause rather than directly.
        /// </summary>
        public void OnResumePressed()
        {
            Notify<InputResumeGameEvent>(new EventContextBase(this));
        }

        public void OnCharacterScreenPressed()
        {
            // Does nothing while the button is disabled, matching the rule set in openPauseMenu.
            if(!CharacterScreenButton.IsEnabled)
            {
                return;
            }

            // The menu closes before the event is sent, so the view mode has already been restored
            // when listeners react.
            disablePauseMenu();
            Notify<OnCharacterScreenEnableEvent>(new EventContextBase(this));
        }

        public void OnMementos()
        {
            // Mementos and Settings only send their events and leave the pause menu open.
            Notify<OnEnableMementoScreenEvent>(new EventContextBase(this));
        }

        public void OnSettings()
        {
            Notify<OnSettingsScreenEnableEvent>(new EventContextBase(this));
        }

        public void OnRestartFromCheckpoint()
        {
            // The event is sent before the menu closes, so listeners running during Notify still
            // see the view mode as PauseMenu.
            Notify<OnRestartFromCheckpointPauseScreenEvent>(new EventContextBase(this));
            disablePauseMenu();
        }

        public void OnRestartLevel()
        {
            Notify<OnRestartLevelEvent>(new EventContextBase(this));
            disablePauseMenu();
        }

        public void OnExitToMainMenu()
        {
            Notify<OnExitToMainMenuEvent>(new EventContextBase(this));
            disablePauseMenu();
        }

        public void OnExitToDesktop()
        {
            // Unlike the other exits, this leaves the menu open and only starts the quit
            // coroutine.
            StartCoroutine(GameControl.Instance.QuitGame(0));
        }
        #endregion
    }
}
