/*
 * Runs the dead-or-alive choice screen. An OnDeadOrAliveScreenEnableEvent fills the three images
 * from the event context, starts listening for confirm input, switches the UI view mode to
 * DeadOrAlive and shows the canvas group. It then fires OnScreenEnabled so the radial selector
 * child starts tracking input. That child's focus callbacks keep isAliveDecision current, and
 * confirm input hides the screen, restores the saved view mode and broadcasts the decision.
 */
using GALDEVIO.UI.DeadOrAlive;

using UnityEngine;
using UnityEngine.UI;

using CanvasGroupExtension;

namespace GALDEVIO.UI
{
    public class DeadOrAliveScreenController : MyBehaviour
    {
        public System.Action OnScreenEnabled;
        public System.Action OnScreenDisabled;

        [SerializeField]
        private Image BackgroundImage;
        [SerializeField]
        private Image AliveImage;
        [SerializeField]
        private Image DeadImage;

        private CanvasGroup currentCanvasGroup;

        /// <summary>
        /// Starts false and holds whichever side the radial child focused last; this is the value
        /// the decision event carries.
        /// </summary>
        private bool isAliveDecision;

        /// <summary>
        /// The view mode saved when the screen opens and put back when it closes.
        /// </summary>
        private GUIControl.GameViewMode previousViewMode;

        public override void Awake()
        {
            base.Awake();

            this.currentCanvasGroup = gameObject.GetComponent<CanvasGroup>();

            RadialDeadOrAliveController radialDeadOrAliveC = gameObject.GetComponentInChildren<RadialDeadOrAliveController>();
            // The left option maps to alive and the right option to dead.
            radialDeadOrAliveC.OnLeftOptionFocused += () => { isAliveDecision = true; };
            radialDeadOrAliveC.OnRightOptionFocused += () => { isAliveDecision = false; };
        }

        public override void Start()
        {
            base.Start();

            // The screen starts hidden; only the enable event shows it.
            CanvasGroupExtension.CanvasGroupExtension.Disable(currentCanvasGroup);
        }

        protected override void SubscribeForEvents()
        {
            Subscribe<OnDeadOrAliveScreenEnableEvent>(onScreenEnable, false);
        }

        private void subscribeEvents()
        {
            // Confirm input is listened to only while the screen is open; disableScreen removes
            // the subscription again.
            Subscribe<InputConfirmMenuEvent>(onConfirmInput, false);
        }

        private void unsubscribeEvents()
        {
            Unsubscribe<InputConfirmMenuEvent>(onConfirmInput, false);
        }

        private void onConfirmInput(EventContextBase context)
        {
            // Closed first, so the cutscene the decision starts returns to the view from before this screen.
            disableScreen();
            Notify<OnDeadOrAliveDecisionEvent>(new OnDeadOrAliveDecisionEventContext(this, isAliveDecision), false);
        }

        private void onScreenEnable(EventContextBase context)
        {
            DeadOrAliveActivationEventContext a = context as DeadOrAliveActivationEventContext;

            this.BackgroundImage.sprite = a.BackgroundSprite;
            this.AliveImage.sprite = a.AliveSprite;
            this.DeadImage.sprite = a.DeadSprite;

            subscribeEvents();

            // Saved before switching, so disableScreen restores whatever mode was active before
            // rather than a fixed mode.
            previousViewMode = UIControll.instance.ViewMode;
            UIControll.instance.ViewMode = GUIControl.GameViewMode.DeadOrAlive;

            CanvasGroupExtension.CanvasGroupExtension.Enable(currentCanvasGroup);

            // Raised last, after the canvas is shown, because this is when the radial child
            // subscribes to pointer events.
            if (OnScreenEnabled != null)
                OnScreenEnabled();
        }

        private void disableScreen()
        {
            unsubscribeEvents();

            UIControll.instance.ViewMode = previousViewMode;

            CanvasGroupExtension.CanvasGroupExtension.Disable(currentCanvasGroup);

            if (OnScreenDisabled != null)
                OnScreenDisabled();
        }
    }
}
