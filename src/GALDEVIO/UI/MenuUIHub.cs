/*
 * Top-level hub for the menu system. It owns a ScreensManager built from the IScreenControllable
 * children, opens screens and steps back through them on events, and reports the new screen count
 * after each change. EnableMenu starts forwarding input to the children, shows the video camera
 * and prepares the background video. Once the video is prepared it plays, the main menu screen is
 * requested and the canvas is shown. DisableWholeMenu undoes this, shutting down every screen and
 * clearing the UI selection. isForwardingToChildren guards the input forwarding, so repeated
 * enable or disable calls do not subscribe twice.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using UnityEngine.EventSystems;
using CanvasGroupExtension;

namespace GALDEVIO.UI
{
    public class MenuUIHub : SystemHub
    {
        #region editor fields
#pragma warning disable 649
        [SerializeField]
        private VideoPlayer videoPlayer;

        [SerializeField]
        private Camera videoCamera;

        [SerializeField]
        private LoadingScreenController loadingScreen;
#pragma warning restore 649

        #endregion

        #region private fields
        private ScreensManager screensManager;
        private CanvasGroup currentCanvasGroup;

        private bool isForwardingToChildren;
        #endregion

        #region MonoBehaviour Callbacks
        public override void Awake()
        {
            base.Awake();

            currentCanvasGroup = gameObject.GetComponent<CanvasGroup>();

            // Screens are gathered once in Awake, so the manager only knows children present at
            // that point.
            screensManager = new ScreensManager(gameObject.GetComponentsInChildren<IScreenControllable>());
        }
        #endregion

        #region Memnto inherited methods
        protected override void SubscribeForEvents()
        {
            // Language changes reach the children whether or not the menu is open.
            ForwardEventToChildren<Localization.LanguageChangedEvent>();

            ForwardEvent<OnMenuScreenEnableEvent>(this);
            ForwardEvent<OnPreviousMenuEvent>(this);
            ForwardEvent<NewGameClickedEvent>(this);
            ForwardEvent<OnChapterSelectedEvent>(this);
            ForwardEvent<CurrentProfileRequestEvent>(this);
            ForwardEvent<OnDeleteProfileEvent>(this);

            // Screen opening and going back are also handled by this hub itself.
            Subscribe<OnMenuScreenEnableEvent>(onScreenEnable);
            Subscribe<OnPreviousMenuEvent>(onPreviousMenu);
        }
        #endregion
        
        #region utility functions

        private void startForwardingEventsToChildren()
        {
            if (!isForwardingToChildren)
            {
                // Back input is handled here rather than forwarded, so it always goes to the
                // screens manager.
                Subscribe<InputBloodsuckingOrBackEvent>(onBackButton);

                ForwardEventToChildren<FadeInRequestEvent>();
                ForwardEventToChildren<InputVerticalMenuEvent>();
                ForwardEventToChildren<InputHorizontalMenuEvent>();
                ForwardEventToChildren<InputDeleteProfileEvent>();
                ForwardEventToChildren<InputConfirmMenuEvent>();
                ForwardEventToChildren<CharacterScreenConfirmEvent>();
                ForwardEventToChildren<InputControllerConnectionChangesEvent>();

                isForwardingToChildren = true;
            }
        }

        private void stopForwardingEventsToChildren()
        {
            if (isForwardingToChildren)
            {
                Unsubscribe<InputBloodsuckingOrBackEvent>(onBackButton);

                StopForwardingEventToChildren<FadeInRequestEvent>();
                StopForwardingEventToChildren<InputVerticalMenuEvent>();
                StopForwardingEventToChildren<InputHorizontalMenuEvent>();
                StopForwardingEventToChildren<InputDeleteProfileEvent>();
                StopForwardingEventToChildren<InputConfirmMenuEvent>();
                StopForwardingEventToChildren<CharacterScreenConfirmEvent>();
                StopForwardingEventToChildren<InputControllerConnectionChangesEvent>();
                isForwardingToChildren = false;
            }
        }
        #endregion

        #region event resolving
        private void onPreviousMenu(EventContextBase context)
        {
            // A back request from a screen is handled exactly like the back button.
            onBackButton(context);
        }

        private void onBackButton(EventContextBase context)
        {
            screensManager.PreviousScreen();
            // Sent after each step back, carrying the manager's current screen count.
            Notify<GUIStageUpdateEvent>(new GUIStageUpdateEventContext(this, screensManager.GetScreensCount));
        }

        private void onScreenEnable(EventContextBase context)
        {
            OnMenuScreenEnableEventContext ctx = context as OnMenuScreenEnableEventContext;
            screensManager.EnableScreen(ctx.ScreenToEnable, ctx.ExtraOpeningContext, ctx.ScreenID, ctx.PreviousScreenAction);
            Notify<GUIStageUpdateEvent>(new GUIStageUpdateEventContext(this, screensManager.GetScreensCount)); 
        }
        #endregion

        #region public methods
        public void EnableMenu()
        {
            startForwardingEventsToChildren();
            videoCamera.gameObject.SetActive(true);

            // The handler is removed before it is added, so calling this again keeps a single
            // handler.
            videoPlayer.prepareCompleted -= onVideoPrepared;
            videoPlayer.prepareCompleted += onVideoPrepared;
            // Preparation finishes later. The menu appears only in onVideoPrepared.
            videoPlayer.Prepare();
        }

        private void onVideoPrepared(VideoPlayer player)
        {
            videoPlayer.Play();
            // The main menu opens first, with SCREEN_DISABLE as the action for the previous
            // screen.
            Notify<OnMenuScreenEnableEvent>(new OnMenuScreenEnableEventContext(this, typeof(MainMenuScreenController), ScreensManager.PreviousScreenAction.SCREEN_DISABLE, null, -1));
            currentCanvasGroup.Enable();
        }

        public void DisableWholeMenu()
        {
            stopForwardingEventsToChildren();
            currentCanvasGroup.Disable();
            screensManager.ShutDownAllScreens();
            videoCamera.gameObject.SetActive(false);
            videoPlayer.Stop();
            // Clears the UI selection so no menu button stays selected while the menu is hidden.
            EventSystem.current.SetSelectedGameObject(null);
        }


        public void QuitGame()
        {
            // Runs the game's quit coroutine on this hub with a delay of 0.
            StartCoroutine(GameControl.Instance.QuitGame(0f));
        }
        #endregion
    }
}
