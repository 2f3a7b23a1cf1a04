using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;

/// <summary>
/// Addendum to <see cref="Actor"/>, this class is responsible for carry out all behaviours that an decoy actors has.
/// </summary>
public class DecoyActor : Actor
{
    /// <summary>
    /// Current state of the decoy; depending on this the animations and logic will change.
    /// </summary>
    [Header("Decoy settings")]
    public DecoyStates CurrentState;

    /// <summary>
    /// Controller for the Skeleton Animation.
    /// </summary>
    public SkeletonAnimation AnimationController;

    /// <summary>
    /// Struct containing the names of all the animations used by the decoy.
    /// </summary>
    public DecoyAnimationNames Animations;

    /// <summary>
    /// The area damager attached to the decoy.
    /// </summary>
    public BattleArenaAreaDamager AreaDamager;

    /// <summary>
    /// Damage dealt by the decoy explosion.
    /// </summary>
    public int Damage = 3;
    /// <summary>
    /// Radius of the decoy's explosion.
    /// </summary>
    public float Radius = 5f;

    /// <summary>
    /// Event launched when the deploy animation completes.
    /// </summary>
    public System.Action OnDeploy;

    /// <summary>
    /// Cached reference for the health script.
    /// </summary>
    Health HealthScript;

    /// <summary>
    /// Time it takes for the skeleton to fade away.
    /// </summary>
    public float FadeTime = 1f;

    /// <summary>
    /// Decoys never take cover, so cover-seeking logic will not pick them.
    /// </summary>
    public override bool CanUseCover { get { return false; } }


    /// <summary>
    /// <see cref="Actor.CurrentHealth"/>
    /// </summary>
    public override int CurrentHealth
    {
        get
        {
            // The Health component is looked up lazily on first read and cached, so reading health
            // before Start still works.
            if (HealthScript == null)
            {
                HealthScript = gameObject.GetComponent<Health>();
            }

            return HealthScript.currentHealth;
        }
    }

    public override void Start()
    {
        base.Start();
        // All state transitions after a one-shot animation are driven from this callback, so the
        // state must be set before each SetAnimation call that is expected to complete.
        AnimationController.AnimationState.Complete += AnimationState_Complete;
    }

    private void AnimationState_Complete(Spine.TrackEntry trackEntry)
    {
        // Complete fires for every animation on the state, including looping ones; states not
        // listed here (BeforeDeploy, Idle, Fading) ignore it.
        switch (CurrentState)
        {
            case DecoyStates.Deploy:
                // Deploy is played looping, so this handler runs at the end of its first loop and
                // switches to Idle, making OnDeploy fire once per Deploy call.
                AnimationController.AnimationState.SetAnimation(0, Animations.Idle, true);
                CurrentState = DecoyStates.Idle;
                if (OnDeploy != null)
                {
                    OnDeploy();
                }
                break;
            case DecoyStates.Hit:
                CurrentState = DecoyStates.Idle;
                AnimationController.AnimationState.SetAnimation(0, Animations.Idle, true);
                break;
            // Both death animations end the same way: the skeleton fades out and the object is
            // destroyed.
            case DecoyStates.Destruction:
            case DecoyStates.Explosion:
                // Switching to Fading first means later completions do not start a second fade
                // coroutine.
                CurrentState = DecoyStates.Fading;
                StartCoroutine(FadeSkeleton());
                break;
        }
    }

    /// <summary>
    /// Decoy Specific implementation of the base behaviour. <br/>
    /// <see cref="Actor.SubscribeForEvents"/>
    /// </summary>
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<HealthChangesEvent>(OnHealthChange);
    }

    /// <summary>
    /// Event callback calls on <see cref="HealthChangesEvent"/>.
    /// </summary>
    /// <param name="context">Information about new current health</param>
    private void OnHealthChange(EventContextBase context)
    {
        HealthChangesContext cxt = context as HealthChangesContext;

        // Death is checked before the hit branch, so a lethal hit plays the death animation
        // instead of the hit reaction.
        if (cxt.CurrentHealth <= 0)
        {
            Alive = false;
            // The decoy is removed from the actor list immediately, while its death animation and
            // fade still play.
            BattleArena.ActorManager.RemoveActorAndCleanup(this);

            // Without an area damager the decoy only breaks apart; with one it explodes and
            // damages its surroundings.
            if (AreaDamager != null)
            {
                AreaDamager.Radius = Radius;
                AreaDamager.Damage = Damage;
                AreaDamager.BattleArena = BattleArena;
                // Explosion damage is credited to the player.
                AreaDamager.SourceDamager = BattleSystemHub.CurrentDamager.Player;                
                // The state is set before DealDamage so any health events raised by the explosion
                // see this decoy already exploding.
                CurrentState = DecoyStates.Explosion;
                AreaDamager.DealDamage();
                AnimationController.AnimationState.SetAnimation(0, Animations.Explosion, false);
            }
            else
            {
                CurrentState = DecoyStates.Destruction;
                AnimationController.AnimationState.SetAnimation(0, Animations.Destruction, false);
            }
        }
        else if (cxt.HealthChange < 0)
        {
            CurrentState = DecoyStates.Hit;
            AnimationController.AnimationState.SetAnimation(0, Animations.Hit, false);
        }
    }

    /// <summary>
    /// Plays the animation of the decoy before deploy..
    /// </summary>
    public void SetBeforeDeploy()
    {
        CurrentState = DecoyStates.BeforeDeploy;
        AnimationController.AnimationState.SetAnimation(0, Animations.BeforeDelploy, true);
    }

    /// <summary>
    /// Plays the animation of the decoy deploy.
    /// </summary>
    public void Deploy()
    {
        CurrentState = DecoyStates.Deploy;
        // This animation loops; the Complete handler moves the decoy to Idle at the end of the
        // first cycle.
        AnimationController.AnimationState.SetAnimation(0, Animations.Deploy, true);
    }

    public override int DealDamage(int damage, Vector2 origin, Ammo.DamageType dmgType, 
        BattleSystemHub.CurrentDamager sourceDamager = BattleSystemHub.CurrentDamager.Unset)
    {
        // The base call runs first, then this decoy's Health component applies the damage itself.
        base.DealDamage(damage, origin, dmgType, sourceDamager);

        Health damaged = GetComponentInChildren<Health>();
        // The reported damage is capped at the health left, e.g. 5 damage on 3 health returns 3.
        int actualDamage = damaged.currentHealth >= damage ? damage : damaged.currentHealth;
        damaged.Damage(damage, origin, dmgType, false);

        return actualDamage;
    }

    public IEnumerator FadeSkeleton()
    {   
        float time = 0f;
        // Alpha falls linearly from 1 to 0 over FadeTime; e.g. FadeTime 1 and half a second
        // elapsed gives alpha 0.5. FadeTime must be above zero.
        float delta = 1f / FadeTime;
        while (time < FadeTime)
        {
            AnimationController.Skeleton.A = 1f - (time * delta);
            // Steps on fixed updates and advances by Timeline.fixedDeltaTime, so the fade follows
            // that timeline rather than frame rate.
            yield return new WaitForFixedUpdate();
            time += Timeline.fixedDeltaTime;
        }
        // The loop may exit with alpha slightly above zero, so it is forced to fully transparent
        // before destruction.
        AnimationController.Skeleton.A = 0f;
        Destroy(gameObject);
    }

    /// <summary>
    /// Struct containing the names of all the animations used by the decoy.
    /// </summary>
    [System.Serializable]
    public struct DecoyAnimationNames
    {
        public string BeforeDelploy;
        public string Deploy;
        public string Idle;
        public string Hit;
        public string Destruction;
        public string Explosion;
    }

    /// <summary>
    /// Enum meant to contain the current state of the decoy; depending on this the animations and logic will change.
    /// </summary>
    public enum DecoyStates
    {
        BeforeDeploy,
        Deploy,
        Idle,
        Hit,
        Destruction,
        Explosion,
        Fading
    }
}
