/*
 * Pools speech bubbles. On each create event it takes a free InGameSpeechBubbleController,
 * creating one from the prefab only when none is free. It records the bubble's tag and shows it at
 * the target's position plus offset, with the text looked up by that tag. When a bubble reports it
 * has finished, it goes back into the free list and a finished event carrying the same tag is
 * raised.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using GALDEVIO.Localization;

namespace GALDEVIO.UI
{
    public class SpeechBubblesManager : MyBehaviour
    {
        [SerializeField]
        private GameObject speechBubblePrefabGO;

        /// <summary>
        /// The chapter's bubble texts, set where the chapter's subtitles are loaded.
        /// </summary>
        public SpeechBubblesModel CurrentChapterBubbles;

        private Transform speechBubblesParentTran;

        private List<InGameSpeechBubbleController> freeBubbles = new List<InGameSpeechBubbleController>();

        /// <summary>
        /// Tag of the request each bubble last served; an entry is overwritten when the bubble is
        /// reused and never removed.
        /// </summary>
        private Dictionary<InGameSpeechBubbleController, string> bubbleTags = new Dictionary<InGameSpeechBubbleController, string>();

        public override void Awake()
        {
            base.Awake();
            speechBubblesParentTran = transform;
        }

        protected override void SubscribeForEvents()
        {
            base.SubscribeForEvents();
            this.Subscribe<CreateSpeechBubbleEvent>(OnSpeechBubbleCreate);
        }

        private void OnSpeechBubbleCreate(EventContextBase context)
        {
            CreateSpeechBubbleEventContext bubbleContext = context as CreateSpeechBubbleEventContext;
            var bubble = getSpeechBubbleForUse();
            bubbleTags[bubble] = bubbleContext.Tag;
            bubble.ShowSpeechBubble(bubbleContext.Target.position + (Vector3)bubbleContext.Offset, CurrentChapterBubbles.GetBubbleByTag(bubbleContext.Tag).BubbleText, bubbleContext.Duration);
        }

        private void createSpeechBubble()
        {
            var bubbleGO = Instantiate(speechBubblePrefabGO, Vector3.zero, Quaternion.identity, speechBubblesParentTran);
            var controller = bubbleGO.GetComponent<InGameSpeechBubbleController>();

            // Subscribed once per instance, so each finished display returns the bubble exactly
            // once.
            controller.OnSpeechBubbleDisabled += onSpeechBubbleDisabled;

            freeBubbles.Add(controller);
        }

        private InGameSpeechBubbleController getSpeechBubbleForUse()
        {
            if (freeBubbles.Count == 0)
            {
                createSpeechBubble();
            }

            // Takes the oldest free bubble, so returned bubbles are reused in order.
            var bubble = freeBubbles[0];
            freeBubbles.RemoveAt(0);

            return bubble;
        }

        private void onSpeechBubbleDisabled(InGameSpeechBubbleController bubbleController)
        {
            freeBubbles.Add(bubbleController);
            // The tag is read from bubbleTags, so a bubble must have served a request before it
            // reports finishing.
            Notify<SpeechBubbleFinishedEvent>(new SpeechBubbleEventContext(this, bubbleTags[bubbleController]));
        }
    }
}
