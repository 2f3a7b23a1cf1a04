/*
 * Runs a chain of speech bubbles. Entering the area requests InitialBubble. When a bubble
 * finishes, the tag it reports picks the next entry in FollowUps, so the chain advances one step
 * per finished bubble and ends after the last follow-up.
 */
using GALDEVIO;
using UnityEngine;

public class SpeechBubbleSystemHub : SystemHubBase
{
    [System.Serializable]
    public class SpeechInfo
    {
        public string SpeechBubbleTag;
        public float Duration;
        public Transform Anchor;
        public Vector2 Offset;
        /// <summary>
        /// When this is set, the bubble is attached to the player's transform and Anchor is
        /// ignored.
        /// </summary>
        public bool IsPlayer;
    }
    public SpeechInfo InitialBubble;
    public SpeechInfo[] FollowUps;

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        Subscribe<SpeechBubbleFinishedEvent>(OnSpeechBubbleFinish);
        SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnObjectEnter, this);
    }

    void OnObjectEnter(EventContextBase context)
    {
        AreaEventContext ConcreteContext = context as AreaEventContext;

        if(ConcreteContext.IsEntering)
        {
            Transform TargetTransform = InitialBubble.IsPlayer ? GameControl.Instance.Player.transform : InitialBubble.Anchor;
            Notify<CreateSpeechBubbleEvent>(new CreateSpeechBubbleEventContext(this, InitialBubble.SpeechBubbleTag, TargetTransform, InitialBubble.Offset, InitialBubble.Duration));
        }
    }

    void OnSpeechBubbleFinish(EventContextBase context)
    {
        SpeechBubbleEventContext ConcreteContext = context as SpeechBubbleEventContext;

        // The initial tag is checked first, so a follow-up with the same tag restarts the chain at
        // FollowUps[0].
        if (InitialBubble.SpeechBubbleTag == ConcreteContext.Tag)
        {
            if (FollowUps.Length == 0)
            {
                return;
            }
            
            SpeechInfo FollowUp = FollowUps[0];
            Transform TargetTransform = FollowUp.IsPlayer ? GameControl.Instance.Player.transform : FollowUp.Anchor;
            Notify<CreateSpeechBubbleEvent>(new CreateSpeechBubbleEventContext(this, FollowUp.SpeechBubbleTag, TargetTransform, FollowUp.Offset, FollowUp.Duration));

            return;
        }

        // If tags are duplicated, the first match wins; a tag that matches nothing does nothing.
        for (int i = 0; i < FollowUps.Length; ++i)
        {
            if(FollowUps[i].SpeechBubbleTag == ConcreteContext.Tag)
            {
                // With three follow-ups, finishing index 2 ends the chain here.
                if(i >= (FollowUps.Length - 1))
                {
                    break; // No more followups...
                }

                SpeechInfo FollowUp = FollowUps[i + 1];
                Transform TargetTransform = FollowUp.IsPlayer ? GameControl.Instance.Player.transform : FollowUp.Anchor;
                Notify<CreateSpeechBubbleEvent>(new CreateSpeechBubbleEventContext(this, FollowUp.SpeechBubbleTag, TargetTransform, FollowUp.Offset, FollowUp.Duration));
                break;
            }
        }
    }
}
