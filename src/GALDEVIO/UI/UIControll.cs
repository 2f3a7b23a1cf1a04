/*
 * Top-level UI switcher that moves between the loading screen, the main menu and the gameplay UI
 * in response to level and menu events. It keeps the current view mode and announces each change
 * through GameViewChangeEvent. Opening the main menu stores the view it came from, so closing the
 * menu can restore that view.
 */
using static GUIControl;
using UnityEngine;

namespace GALDEVIO.UI
{
    public class UIControll : MyBehaviour
    {
        /// <summary>
        /// Assigned in Awake. If more than one instance exists, the last one to wake overwrites it.
        /// </summary>
        public static UIControll instance;
        private GameViewMode currentGameView;
        private GameViewMode previousViewMode; //Used to be able to return to whatever the previous view was (either freegame or minigame)

        public GameViewMode ViewMode
        {
            get { return currentGameView; }
            set
            {
                // Notify runs before the field is updated, so listeners receive both the new value
                // and the still-unchanged current view in one context.
                Notify<GameViewChangeEvent>(new GameViewChangeEventContext(this, value, currentGameView));
                currentGameView = value;
            }
        }

        [SerializeField] private LoadingScreenController loadingScreen;
        [SerializeField] private MenuUIHub menuUIHub;
        [SerializeField] private GameplayUIHub gameplayUIHub;

        public override void Awake()
        {
            base.Awake();
            instance = this;
        }

        public override void Start()
        {
            // Both hubs start hidden and stay hidden until one of the event handlers below turns
            // one of them on.
            base.Start();
            menuUIHub.DisableWholeMenu();
            gameplayUIHub.DisableGameplayUI();
        }

        protected override void SubscribeForEvents()
        {
            Subscribe<LevelStartsEvent>(onLevelStarts);
            Subscribe<LoadingFinishedEvent>(onLoadingLevelFinished);
            Subscribe<LevelLoadingStartEvent>(onLevelLoadingStarts);
            //Main Menu
            Subscribe<InputMainMenuEvent>(onOpenMainMenu);
            Subscribe<InputCloseGUIWindowEvent>(onCloseMainMenu);
        }

        private void onOpenMainMenu(EventContextBase context)
        {
            // Saved before ViewMode changes, so onCloseMainMenu restores the view that was active
            // when the menu opened.
            previousViewMode = currentGameView;
            gameplayUIHub.DisableGameplayCanvas();
            menuUIHub.EnableMenu();
            ViewMode = GameViewMode.MainMenu;
        }

        private void onCloseMainMenu(EventContextBase context)
        {
            menuUIHub.DisableWholeMenu();
            gameplayUIHub.EnableGameplayCanvas();
            ViewMode = previousViewMode;
        }

        private void onLevelLoadingStarts(EventContextBase context)
        {
            // The context is cast to LoadingEventContext to get the scene name the loading screen
            // shows.
            loadingScreen.EnableScreen((context as LoadingEventContext).SceneName);
            ViewMode = GameViewMode.LoadingScreen;
        }

        private void onLoadingLevelFinished(EventContextBase context)
        {
            menuUIHub.DisableWholeMenu();
            gameplayUIHub.EnableGameplayUI();
            loadingScreen.DisableScreen();
            ViewMode = GameViewMode.InGameFree;
            // The fade-in is requested last, after the loading screen is hidden and the view is
            // set to InGameFree.
            Notify<FadeInRequestEvent>(new FadingEventContext(this, true));
        }

        private void onLevelStarts(EventContextBase context)
        {
            // This flag decides whether a freshly started level opens straight into the main menu
            // or into free play.
            if (((LevelStartsContext)context).OpenMainMenuOnLevelLoad)
            {
                gameplayUIHub.DisableGameplayUI();
                menuUIHub.EnableMenu();
                ViewMode = GameViewMode.MainMenu;
            }
            else
            {
                menuUIHub.DisableWholeMenu();
                gameplayUIHub.EnableGameplayUI();
                ViewMode = GameViewMode.InGameFree;
            }
        }
    }
}
