/*
 * Moves the in-game HUD between free roam and battle. It sets the UI view mode, switches the
 * screen-border animation, and fades the battle arena HUD canvas group in or out as battle events
 * and arena-state changes arrive. At most one fade coroutine runs at a time: starting either
 * direction stops both before launching the new one. HUDFadeIn brings the HUD back and asks the
 * timers and objectives controllers to animate in. EnableOnlyFreeGameHUD hides every battle
 * element.
 */
using UnityEngine;
using CanvasGroupExtension;
using static GUIControl;

namespace GALDEVIO.UI
{
    public class HUDScreenController : MyBehaviour
    {
        [SerializeField] private Animator screenBordersAnim = null;
        [Range(0.0f, 1.0f)]
        [SerializeField] private float fadingInStep;
        [Range(0.0f, 1.0f)]
        [SerializeField] private float fadingOutStep;
        [SerializeField] private CanvasGroup battleArenaHUDCanvasGroup = null;
        [SerializeField] private CanvasGroup battleBottomPanelCanvasGroup = null;

        [SerializeField] private TimersController timersController = null;

        [SerializeField] private MainHUDController mainHUD = null;

        /// <summary>
        /// Found among the children in Awake rather than assigned in the inspector.
        /// </summary>
        private ObjectivesController objectivesController = null;

        private Coroutine fadingInCoroutine = null;
        private Coroutine fadingOutCoroutine = null;

        public override void Awake()
        {
            base.Awake();

            objectivesController = gameObject.GetComponentInChildren<ObjectivesController>();
        }

        public override void Start()
        {
            base.Start();

            UIControll.instance.ViewMode = GameViewMode.InGameFree;
            // The bottom panel starts hidden. HUDFadeIn is what enables it again.
            battleBottomPanelCanvasGroup.Disable();
        }

        public void EnableOnlyFreeGameHUD()
        {
            mainHUD.OnJackHUDForceEnable(null);
            battleArenaHUDCanvasGroup.Disable();
            battleBottomPanelCanvasGroup.Disable();
            timersController.AnimateDisablingTimers();
            objectivesController.AnimateDisabling();
        }

        protected override void SubscribeForEvents()
        {
            this.Subscribe<BattleEndsEvent>(onBattleExited);
            this.Subscribe<BattleEnteredEvent>(onBattleEntered);
            this.Subscribe<RespawnStartsEvent>(onRespawnStarts);
            this.Subscribe<BattleArenaStateChangeEvent>(onBattleArenaStateChanged);
        }

        private void onBattleArenaStateChanged(EventContextBase context)
        {
            BattleArenaStateChangeEventContext stateChange = context as BattleArenaStateChangeEventContext;
            // Only these two states trigger a fade. Every other arena state leaves the HUD as it
            // is.
            switch (stateChange.Current)
            {
                case BattleArenaInputController.BattleArenaGUIState.EnemyTurn:
                    fadeOutBattleBottomPanel();
                    break;
                case BattleArenaInputController.BattleArenaGUIState.NoActionSelected:
                    fadeInBattleBottomPanel();
                    break;
                default:
                    break;
            }
        }

        private void onRespawnStarts(EventContextBase context)
        {
            startFadingOut();
        }

        private void fadeOutBattleBottomPanel()
        {
            startFadingOut();
        }

        private void fadeInBattleBottomPanel()
        {
            startFadingIn();
        }

        private void onBattleEntered(EventContextBase context)
        {
            UIControll.instance.ViewMode = GameViewMode.BattleArena;
            // Entering a battle hides the arena HUD first. It comes back later through HUDFadeIn
            // or the NoActionSelected state.
            startFadingOut();
            screenBordersAnim.SetTrigger("WidenBorders");
        }

        private void onBattleExited(EventContextBase context)
        {
            UIControll.instance.ViewMode = GameViewMode.InGameFree;
            startFadingOut();
            screenBordersAnim.SetTrigger("NarrowBorders");
        }

        public void HUDFadeIn()
        {
            // Announces that the entry text is gone before the fade begins.
            Notify<EntryTextDisappearedEvent>(new EventContextBase(this));
            startFadingIn();
            battleBottomPanelCanvasGroup.Enable();

            timersController.AnimateEnablingAvailableTimers();
            objectivesController.AnimateEnabling();
        }

        private void startFadingOut()
        {
            // Stopping a coroutine skips its onFinished callback, so the handle is cleared here
            // directly. Stopping the fade-in as well keeps two coroutines from writing the same
            // alpha.
            if (fadingOutCoroutine != null)
            {
                StopCoroutine(fadingOutCoroutine);
                fadingOutCoroutine = null;
            }
            if (fadingInCoroutine != null)
            {
                StopCoroutine(fadingInCoroutine);
                fadingInCoroutine = null;
            }
            fadingOutCoroutine = FadingUtility.CanvasGroupFadingOut(this, battleArenaHUDCanvasGroup, fadingOutStep, 
                () =>
                {
                    // Clears the handle once the fade finishes, so the next start does not try to
                    // stop a coroutine that has already ended.
                    fadingOutCoroutine = null;
                });
        }

        private void startFadingIn()
        {
            // Same cancellation as in startFadingOut, in the opposite order.
            if (fadingInCoroutine != null)
            {
                StopCoroutine(fadingInCoroutine);
                fadingInCoroutine = null;
            }
            if (fadingOutCoroutine != null)
            {
                StopCoroutine(fadingOutCoroutine);
                fadingOutCoroutine = null;
            }
            fadingInCoroutine = FadingUtility.CanvasGroupFadingIn(this, battleArenaHUDCanvasGroup, fadingInStep,
                () =>
                {
                    fadingInCoroutine = null;
                });
        }
    }
}
