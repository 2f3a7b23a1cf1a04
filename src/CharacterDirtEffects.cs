/*
 * Plays the character's dirt effects: a one-shot slide animation on a reused object when a dodge
 * is a slide, and a fresh copy of the impact effect for each impact event.
 */
using UnityEngine;
using Spine.Unity;

public class CharacterDirtEffects : MyBehaviour {

    public SkeletonAnimation ImpactEffect;
    public string ImpactAnimation;

    public SkeletonAnimation SlideEffect;
    public string SlideAnimation;

    public override void Start() {
        base.Start();

        // The slide plays without looping, so Complete fires once per play and hides the object
        // again until the next slide turns it on.
        SlideEffect.AnimationState.Complete += OnSlideEnd;
        SlideEffect.gameObject.SetActive(false);
    }

    private void OnSlideEnd(Spine.TrackEntry trackEntry) {
        SlideEffect.gameObject.SetActive(false);
    }

    protected override void SubscribeForEvents() {
        base.SubscribeForEvents();

        Subscribe<ImpactEvent>(OnImpact);
        Subscribe<DodgeOccuredEvent>(OnSlide);
    }

    private void OnSlide(EventContextBase context) {
        DodgeEventContext tmp = context as DodgeEventContext;
        if(tmp.Slide == true) {
            SlideEffect.gameObject.SetActive(true);
            SlideEffect.AnimationState.SetAnimation(0, SlideAnimation, false);
        }
    }

    private void OnImpact(EventContextBase context) {
        // Each impact gets its own copy under the dynamic objects parent at the character's
        // position, so overlapping impacts do not interrupt each other.
        var obj = Instantiate(ImpactEffect.gameObject, transform.position, Quaternion.identity, MasksHolder.Instance.DynamicObjectsParent.transform);
        DestroyOnAnimationComplete script = obj.GetComponent<DestroyOnAnimationComplete>();
        script.AnimationName = ImpactAnimation;
        script.Play();
    }
}
