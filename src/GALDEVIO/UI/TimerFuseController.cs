/*
 * Shows a fuse-style countdown bar: the timer start event shows it, the stop event hides it, and
 * start and update events shift its parts by the fraction of time left.
 */
using UnityEngine;

namespace GALDEVIO.UI
{
    public class TimerFuseController : MyBehaviour
    {
        [SerializeField] private GameObject contentGO;
        [SerializeField] private RectTransform fuseMaskRectTran, fuseImgRectTran, knotRectTran;

        public override void Start()
        {
            base.Start();
            DisableFuse();
        }

        protected override void SubscribeForEvents()
        {
            base.SubscribeForEvents();
            Subscribe<TimerStartEvent>(onTimerStart);
            Subscribe<TimerStopEvent>(onTimerStop);
            Subscribe<TimerUpdateEvent>(onTimerUpdate);
        }

        private void onTimerUpdate(EventContextBase context)
        {
            var timerContext = context as TimerUpdateEventContext;
            setFusePercentage(timerContext.TimeLeft / timerContext.TimeMax);
        }

        private void onTimerStop(EventContextBase context)
        {
            DisableFuse();
        }

        private void onTimerStart(EventContextBase context)
        {
            // The start event's context is read as TimerUpdateEventContext for its TimeLeft and
            // TimeMax, the same way updates are read.
            var timerContext = context as TimerUpdateEventContext;
            EnableFuse();
            setFusePercentage(timerContext.TimeLeft / timerContext.TimeMax);
        }

        private void setFusePercentage(float percentage)
        {
            // The offset is the spent fraction of the mask width. For example, with a width of 200
            // and 25% left, x = 200 * 0.75 = 150. The mask and knot move by this offset, and the
            // fuse image moves by the opposite amount.
            Vector2 offset = new Vector2(fuseMaskRectTran.rect.size.x * (1 - percentage), 0);
            fuseMaskRectTran.anchoredPosition = offset;
            knotRectTran.anchoredPosition = offset;
            fuseImgRectTran.anchoredPosition = -offset;
        }

        public void DisableFuse()
        {
            contentGO.SetActive(false);
        }

        public void EnableFuse()
        {
            contentGO.SetActive(true);
        }
    }
}
