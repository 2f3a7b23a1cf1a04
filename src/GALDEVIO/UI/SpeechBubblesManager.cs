using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;

namespace GALDEVIO.UI
{
    /// <summary>
    /// Keeps a pool of speech bubbles and creates a new one when none is free.
    /// </summary>
    public class SpeechBubblesManager : MyBehaviour
    {
        [SerializeField]
        private GameObject speechBubblePrefabGO;

        private Transform speechBubblesParentTran;

        private List<InGameSpeechBubbleController> freeBubbles = new List<InGameSpeechBubbleController>();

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

        }

        private void createSpeechBubble()
        {
            var bubbleGO = Instantiate(speechBubblePrefabGO, Vector3.zero, Quaternion.identity, speechBubblesParentTran);
            var controller = bubbleGO.GetComponent<InGameSpeechBubbleController>();

            // Disabled bubbles come back to the free list through this callback.
            controller.OnSpeechBubbleDisabled += onSpeechBubbleDisabled;

            freeBubbles.Add(controller);
        }

        private InGameSpeechBubbleController getSpeechBubbleForUse()
        {
            if (freeBubbles.Count == 0)
            {
                createSpeechBubble();
            }

            // The list is never empty here because a bubble was just made when it was.
            var bubble = freeBubbles[0];
            freeBubbles.RemoveAt(0);

            return bubble;
        }

        private void onSpeechBubbleDisabled(InGameSpeechBubbleController bubbleController)
        {
            freeBubbles.Add(bubbleController);
        }
    }
}
