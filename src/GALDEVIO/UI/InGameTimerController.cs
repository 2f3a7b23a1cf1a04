/*
 * Shows a countdown value as text on a CanvasGroup that starts hidden. The start handler writes
 * the time and shows the group, the update handler rewrites the text, and the stop handler hides
 * the group again.
 */
using TMPro;
using UnityEngine;
using CanvasGroupExtension;

namespace GALDEVIO.UI
{
    public class InGameTimerController : MyBehaviour
    {
        private TMP_Text timerText = null;
        private CanvasGroup currentCanvasGroup = null;

        public override void Awake()
        {
            base.Awake();

            currentCanvasGroup = gameObject.GetComponent<CanvasGroup>();
            // Both the CanvasGroup and the text component must sit on this same GameObject.
            timerText = gameObject.GetComponent<TMP_Text>();
        }

        public override void Start()
        {
            base.Start();

            currentCanvasGroup.Disable();
        }

        protected override void SubscribeForEvents()
        {
        }

        private void onTimerStart(EventContextBase context)
        {
            TimerUpdateEventContext timerContext = context as TimerUpdateEventContext;
            // The "0.00" format keeps two decimals, so 4.5 shows as 4.50.
            timerText.text = timerContext.TimeLeft.ToString("0.00");
            currentCanvasGroup.Enable();
        }

        private void onTimerUpdate(EventContextBase context)
        {
            TimerUpdateEventContext timerContext = context as TimerUpdateEventContext;
            timerText.text = timerContext.TimeLeft.ToString("0.00");
        }

        private void onTimerStop(EventContextBase context)
        {
            currentCanvasGroup.Disable();
        }
    }
}
