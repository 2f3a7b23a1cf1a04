/*
 * Drives a hanging object that can be shot down. When its health reaches zero while it still
 * hangs, it plays a side-specific hit animation, and the falling visual's Spine "break" event then
 * starts a coroutine that moves the visual down each fixed step until it meets ground that is not
 * a breakable platform. When the impact animation completes, a fade-out starts and the end of the
 * action is reported. While the object falls, its damage collider is enabled and area-enter events
 * damage actors below it. The Fallen flag and the private State value are shared by all these
 * steps, and SetState, OnRespawn and the serialization methods rebuild visuals and colliders from
 * that flag.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Spine;
using Spine.Unity;

public class ShootableObjectSystemHub : SystemHubBase, IActionEndDelay, ISerializeLevelObject
{
    /// <summary>
    /// Returned by SerializationTag and passed to ShootableObjectData when saving.
    /// </summary>
    public string serialiationTag;
    public string SerializationTag
    {
        get
        {
            return serialiationTag;
        }
    }
    /// <summary>
    /// Invoked with null from FadeObject, after the impact animation has finished; when unset it is
    /// skipped.
    /// </summary>
    public Ammo.BulletAction OnActionEnd { get; set; }

    public float FadeDuration = 2.0f;
    public List<ParticleSystem> Effects = new List<ParticleSystem>();

    public SkeletonAnimation FallingVisual;
    public SkeletonAnimation LoseChainVisual;

    /// <summary>
    /// Spine animation names; Hit, ObjectFalling, ChainAfterHit and Impact may contain a
    /// "&lt;SIDE&gt;" placeholder that is replaced with "right" or "left" depending on the hit
    /// direction.
    /// </summary>
    [Serializable]
    public class AnimationNames
    {
        public string Idle;
        public string IdleHightlight;
        public string ObjectFalling;
        public string ChainAfterHit;
        public string Impact;
        public string Hit;
        public string ChainIdle;
    }

    public AnimationNames Animations;

    /// <summary>
    /// Sequence followed by the code: Idle until the killing hit, ChainHit during the hit
    /// animation, ObjectFalling until ground is found, Impact until the impact animation completes,
    /// then Fallen.
    /// </summary>
    public enum ShootableObjectState
    {
        Idle,
        ObjectFalling,
        ChainHit, 
        Impact,
        Fallen
    }

    public Collider2D[] ChainCollider;
    public BoxCollider2D DamageCollider;
    /// <summary>
    /// Set true as soon as the fall starts and restored by serialization; its value at Start
    /// decides the starting look through the SetState call there.
    /// </summary>
    [HideInInspector]
    public bool Fallen = false;

    public int DamageDone = 1; /// just change when necessary
    public float FallSpeed = 5.0f; /// just change when necessary

    [SerializeField]
    public List<BreakablePlatform> BreakablePlatforms;

    public AudioSystem.SoundBundle ImpactSound;
    public AudioSource ImpactSoundSource;

    /// <summary>
    /// Bottom centre of DamageCollider relative to its transform, used as the ray origin while
    /// falling.
    /// </summary>
    private Vector2 CenterOffset;
    private BattleSystemHub ParentBattle;
    /// <summary>
    /// World position of FallingVisual at Start, restored on respawn and when SetState is called
    /// with false.
    /// </summary>
    private Vector2 OriginalPosition;
    /// <summary>
    /// Side chosen on the killing hit and reused by BreakOff and the impact animation so that all
    /// three animations play the same side.
    /// </summary>
    private bool HitRight = false;
    private ShootableObjectState State;
    private bool InBattleArena;
    /// <summary>
    /// Counts idle completions during a battle so that the highlight plays on every second one.
    /// </summary>
    private int HighlightCounter = 0;

    public override void Start()
    {
        base.Start();
        OriginalPosition = FallingVisual.transform.position;
        State = ShootableObjectState.Idle;
        if (ParentSystemHub is BattleSystemHub)
        {
            ParentBattle = ParentSystemHub as BattleSystemHub;
            ParentBattle.RegisterShootableObject(this);
        }
        // Spine events from the falling visual trigger BreakOff, and animation completions drive
        // both the idle highlight and the step from impact to fade.
        FallingVisual.AnimationState.Event += OnSpineEvent;
        FallingVisual.AnimationState.Complete += AnimationState_Complete;
        DamageCollider.enabled = false;
        CenterOffset = DamageCollider.offset;
        // Example: offset (0, 1) and size.y 2 give (0, 0), the collider's bottom edge.
        CenterOffset += Vector2.down * (DamageCollider.size.y / 2.0f);
        // Applies the starting Fallen value, so an object that begins shot down is invisible and
        // has its chain colliders off.
        SetState(Fallen);
        InBattleArena = false;
    }

    void OnSpineEvent(TrackEntry trackEntry, Spine.Event e)
    {
        // The "break" event marks the moment the object leaves its chain; all other event names
        // are ignored.
        switch(e.ToString())
        {
            case "break":
                BreakOff();
                break;
        }
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        SubscribeAsChild<HealthChangesEvent>(OnHealthChange, this);
        SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnAreaEnter, this);
        // Respawn and battle events are received without the child filter, while health and area
        // events come only from this hub's own children.
        Subscribe<RespawnStartsEvent>(OnRespawn);
        Subscribe<BattleEnteredEvent>(OnBattleEntered);
        Subscribe<BattleEndsEvent>(OnBattleEnd);
    }

    private void OnBattleEnd(EventContextBase context)
    {
        InBattleArena = false; 
    }

    private void OnBattleEntered(EventContextBase context)
    {
        InBattleArena = true;
    }

    private void OnRespawn(EventContextBase context)
    {
        Fallen = false;
        DamageCollider.enabled = false;
        InBattleArena = false;
        State = ShootableObjectState.Idle;
        for (int i = 0; i < ChainCollider.Length; i++)
        {
            ChainCollider[i].enabled = true;
        }
        // Stops any fall or fade that is running so it cannot move or hide the object after the
        // reset.
        StopAllCoroutines();
        for (int i = 0; i < Effects.Count; i++)
            Effects[i].Play();
        FallingVisual.Skeleton.SetColor(new Color(FallingVisual.Skeleton.GetColor().r, FallingVisual.Skeleton.GetColor().g, FallingVisual.Skeleton.GetColor().b, 1.0f));
        LoseChainVisual.gameObject.SetActive(false);
        FallingVisual.transform.position = OriginalPosition;
        FallingVisual.AnimationState.SetAnimation(0, Animations.Idle, true);
        // Forwards the respawn to child systems once this object has reset itself.
        NotifyChildren<RespawnStartsEvent>(context);
    }

    private void OnAreaEnter(EventContextBase context)
    {
        AreaEventContext parsedContext = context as AreaEventContext;
        // Only entering colliders take damage; exits are ignored.
        if(!parsedContext.IsEntering)
        {
            return;
        }
        Health health = parsedContext.ObjectCollider.GetComponent<Health>();
        if(health!=null)
        {
            Actor actor = health.GetComponentInParent<Actor>();
            if(actor != null)
            {
                // The damage direction points from this object toward the hit collider.
                health.Damage(DamageDone, transform.position, parsedContext.ObjectCollider.transform.position - transform.position, Ammo.DamageType.MeleeWeapon ,false, false);
                // Actors that are not the player are also stunned with a value of 1; the player
                // only takes damage.
                if(actor.Affiliation != Actor.Factions.Player)
                {
                    health.SetStunned(1);
                }
            }
        }    
    }

    private void OnHealthChange(EventContextBase context)
    {
        HealthChangesContext parsedContext = context as HealthChangesContext;
        // Acts only while the object still hangs and health has dropped to zero or below; fallen
        // objects and hits it survives are ignored.
        if(!(Fallen || parsedContext.CurrentHealth > 0))
        {
            string animationName = Animations.Hit;
            // A positive x direction picks the right-side animation; zero or a negative value
            // picks the left.
            if (parsedContext.DirectionOfHealthChangeSource.x > 0)
            {
                HitRight = true;
                animationName = animationName.Replace("<SIDE>", "right");
            }
                
            else
            {
                HitRight = false;
                animationName = animationName.Replace("<SIDE>", "left");
            }
                
            State = ShootableObjectState.ChainHit;
            FallingVisual.AnimationState.SetAnimation(0, animationName, false);
            // Chain colliders are turned off so the object cannot be hit again while it falls.
            for(int i = 0; i < ChainCollider.Length; i++)
            {
                ChainCollider[i].enabled = false;
            }
        }
    }
    public void OnDrawGizmosSelected()
    {
        DrawGizmo();
    }
    /// <summary>
    /// Shows the separate chain visual with its falling-chain animation, loops the side-specific
    /// falling animation, enables the damage collider and starts MoveObject.
    /// </summary>
    public void BreakOff()
    {
        string animationName = Animations.ObjectFalling;
        string chainAnimationName = Animations.ChainAfterHit;
        
        if (HitRight)
        {
            animationName = animationName.Replace("<SIDE>", "right");
            chainAnimationName = chainAnimationName.Replace("<SIDE>", "right");
        }
        else
        {
            animationName = animationName.Replace("<SIDE>", "left");
            chainAnimationName = chainAnimationName.Replace("<SIDE>", "left");
        }

        State = ShootableObjectState.ObjectFalling;
        LoseChainVisual.gameObject.SetActive(true);
        LoseChainVisual.AnimationState.SetAnimation(0, chainAnimationName, false);
        FallingVisual.AnimationState.SetAnimation(0, animationName, true);
        DamageCollider.enabled = true;
        StartCoroutine(MoveObject());
    }

    /// <summary>
    /// Damages the Health on this object or, when there is none, the first Health found among its
    /// children.
    /// </summary>
    public void DealDamage(int damage, Vector2 origin, Ammo.DamageType type)
    {
        Health health = GetComponent<Health>();
        if(health == null)
        {
            health = GetComponentInChildren<Health>();
        }
        health.Damage(damage, origin, type, false);
    }
    /// <summary>
    /// Sets the fallen or hanging look without playing the fall. Hanging returns the visual to
    /// OriginalPosition with full alpha and enables the chain colliders; fallen hides the visual
    /// with alpha 0 and plays the chain idle animation.
    /// </summary>
    public void SetState(bool state)
    {
        // Turned off in both cases, because in the shown code the damage collider is on only from
        // BreakOff until landing.
        DamageCollider.enabled = false;
        Fallen = state;
        if(Fallen)
        {
            State = ShootableObjectState.Fallen;
            LoseChainVisual.AnimationState.SetAnimation(0, Animations.ChainIdle, true);
            LoseChainVisual.gameObject.SetActive(true);
            FallingVisual.Skeleton.SetColor(new Color(FallingVisual.Skeleton.GetColor().r, FallingVisual.Skeleton.GetColor().g, FallingVisual.Skeleton.GetColor().b, 0.0f));
            for (int i = 0; i < ChainCollider.Length; i++)
            {
                ChainCollider[i].enabled = false;
            }
        }
        else
        {
            State = ShootableObjectState.Idle;
            LoseChainVisual.gameObject.SetActive(false);
            FallingVisual.Skeleton.SetColor(new Color(FallingVisual.Skeleton.GetColor().r, FallingVisual.Skeleton.GetColor().g, FallingVisual.Skeleton.GetColor().b, 1.0f));
            FallingVisual.AnimationState.SetAnimation(0, Animations.Idle, true);
            for (int i = 0; i < ChainCollider.Length; i++)
            {
                ChainCollider[i].enabled = true;
            }
            FallingVisual.transform.position = OriginalPosition;
        }
    }

    /// <summary>
    /// Previews the landing spot in the editor. It casts 50 units down from the damage collider's
    /// centre against ground-like layers, skips breakable platform colliders, and draws a box of
    /// the collider's size resting on the first remaining hit.
    /// </summary>
    public void DrawGizmo()
    {
        Vector2 begin = DamageCollider.offset + (Vector2)DamageCollider.transform.position;
        RaycastHit2D[] info = Physics2D.RaycastAll(begin, Vector2.down, 50, LayerMask.GetMask("Ground", "Obstacles",
            "One-Way Platforms", "PenetrableGround"));
        int index = FindFirstHit(info);
        if (index < 0)
        {
            return;
        }
        // Raising the hit point by half the collider height places the bottom of the box on the
        // surface.
        Vector2 point2 = info[index].point + Vector2.up * DamageCollider.size.y / 2.0f;
        Color oldColor = Gizmos.color;
        Gizmos.color = new Color(0, 0.5f, 1.0f, 0.5f);
        Gizmos.DrawCube(point2, DamageCollider.size);
        DrawArrow(point2);
        Gizmos.color = oldColor;
    }

    /// <summary>
    /// Draws a line from the collider to the landing box, plus two 1-unit strokes set 20 degrees
    /// either side of straight up, forming an arrowhead that points down at the centre.
    /// </summary>
    public void DrawArrow(Vector2 center)
    {
        Gizmos.color = new Color(0.5f, 1.0f, 1.0f, 0.75f);
        Gizmos.DrawLine(DamageCollider.transform.position, center);
        float angle = 20.0f * (Mathf.PI / 180);
        Vector2 direction = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
        Gizmos.DrawLine(center, center + (direction));
        direction.x = -direction.x;
        Gizmos.DrawLine(center, center + (direction));
        return;
    }

    /// <summary>
    /// True when the collider belongs to any listed breakable platform; such hits do not stop the
    /// fall.
    /// </summary>
    public bool HitBreakableCollider(Collider2D collider)
    {
        for (int i = 0; i < BreakablePlatforms.Count; i++)
        {
            if (BreakablePlatforms[i].Collider == collider)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the index of the first hit, in array order, whose collider is not a breakable
    /// platform, or -1 when the array is empty or every hit is breakable.
    /// </summary>
    public int FindFirstHit(RaycastHit2D[] info)
    {
        for (int i = 0; i < info.Length; i++)
        {
            bool found = true;
            for (int j = 0; j < BreakablePlatforms.Count; j++)
            {
                if (BreakablePlatforms[j].Collider == info[i].collider)
                {
                    found = false;
                }
            }
            if (found) return i;
        }
        return -1;
    }

    private void AnimationState_Complete(TrackEntry trackEntry)
    {
        // Only completions in the Idle and Impact states act; in other states the current
        // animation simply ends.
        switch (State)
        {
            case ShootableObjectState.Idle:
                if(InBattleArena)
                {
                    // Example: the counter goes 1, then 2 and resets, so the first completion
                    // replays Idle, the second plays IdleHightlight, and the pattern repeats.
                    HighlightCounter++;
                    if (HighlightCounter > 1)
                    {
                        HighlightCounter = 0;
                        FallingVisual.AnimationState.SetAnimation(0, Animations.IdleHightlight, false);
                    }
                    else
                    {
                        FallingVisual.AnimationState.SetAnimation(0, Animations.Idle, false);
                    }
                }
                else
                {
                    FallingVisual.AnimationState.SetAnimation(0, Animations.Idle, false);
                }
                break;
            case ShootableObjectState.Impact:
                // The end of the impact animation starts the fade; State becomes Fallen so that
                // later completions do nothing.
                StartCoroutine(FadeObject());
                State = ShootableObjectState.Fallen;
                break;
        }
    }

    /// <summary>
    /// Saves whether the object was shot down, along with the current health of the Health
    /// component in its children.
    /// </summary>
    public SerializationDataBase GetSerializationData()
    {
        ShootableObjectData data = new ShootableObjectData(SerializationTag);
        data.ShotDown = Fallen;
        Health hp = GetComponentInChildren<Health>();
        data.Health = hp.currentHealth;
        return data;
    }

    public void SetSerializedData(SerializationDataBase data)
    {
        ShootableObjectData parsedData = data as ShootableObjectData;
        Fallen = parsedData.ShotDown;
        // Health is restored through SetHealthEvent before the visual state and the breakable
        // platforms are set to match the saved flag.
        Notify<SetHealthEvent>(new HealthChangesContext(this, parsedData.Health));
        SetState(Fallen);
        for (int i = 0; i < BreakablePlatforms.Count; i++)
            BreakablePlatforms[i].SetState(Fallen);
    }

    /// <summary>
    /// Reads an int and then the fallen flag, so the stored order must match, and applies the flag
    /// to this object and its breakable platforms.
    /// </summary>
    public void LoadSerializedData(ES2Reader reader)
    {
        int t = reader.Read<int>();
        Fallen = reader.Read<bool>();
        SetState(Fallen);
        for (int i = 0; i < BreakablePlatforms.Count; i++)
            BreakablePlatforms[i].SetState(Fallen);
    }

    public void OnLevelLoaded()
    {
        
    }

    /// <summary>
    /// Each fixed step casts a ray from the collider's bottom, down the length of the coming move.
    /// A breakable platform hit notifies children and the fall continues; any other hit ends the
    /// loop after one last move and switches State to Impact.
    /// </summary>
    public IEnumerator MoveObject()
    {
        Fallen = true;
        bool ground = false;
        while (!ground)
        {
            yield return new WaitForFixedUpdate();
            Vector2 bot = DamageCollider.transform.position + (Vector3)CenterOffset;
            // Example: FallSpeed 5 with a 0.02 fixed step moves 0.1 units per step.
            float nextMove = Timeline.fixedDeltaTime * FallSpeed;
            RaycastHit2D info = Physics2D.Raycast(bot, Vector2.down, nextMove, MasksHolder.Instance.PlatformMask);
            if (info)
            {
                if (HitBreakableCollider(info.collider))
                {
                    NotifyChildren<BreakablePlatformHitEvent>(new BreakablePlatformEventContext(this, this));
                }
                else
                {
                    ground = true;
                    State = ShootableObjectState.Impact;
                }
            }
            FallingVisual.transform.position = new Vector3(FallingVisual.transform.position.x,
            FallingVisual.transform.position.y - nextMove);
        }

        // The impact animation uses the same side as the hit; its completion leads to FadeObject
        // through AnimationState_Complete.
        string aName = Animations.Impact.Replace("<SIDE>", HitRight ? "right" : "left");
        FallingVisual.AnimationState.SetAnimation(0, aName, false);
        DamageCollider.enabled = false;
        ImpactSoundSource.Play();
    }

    /// <summary>
    /// Stops the effects, announces the item as broken, invokes OnActionEnd, then lowers the
    /// visual's alpha linearly over FadeDuration seconds of fixed steps.
    /// </summary>
    public IEnumerator FadeObject()
    {
        for (int i = 0; i < Effects.Count; i++)
            Effects[i].Stop();
        NotifyChildren<ItemBrokenEvent>(new EventContextBase(this));
        if (OnActionEnd != null)
            OnActionEnd(null);
        float alpha = 1.0f;
        // Example: FadeDuration 2 gives 0.5 per second, so each 0.02 step lowers alpha by 0.01 and
        // the fade takes about 100 steps.
        float delta = 1.0f / FadeDuration;
        while (alpha > 0.0f)
        {
            yield return new WaitForFixedUpdate();
            float change = delta * Timeline.fixedDeltaTime;
            alpha -= change;
            FallingVisual.Skeleton.SetColor(new Color(FallingVisual.Skeleton.GetColor().r, FallingVisual.Skeleton.GetColor().g, FallingVisual.Skeleton.GetColor().b, alpha));
        }
        // The loop can end slightly below zero, so alpha is then set to exactly 0.
        FallingVisual.Skeleton.SetColor(new Color(FallingVisual.Skeleton.GetColor().r, FallingVisual.Skeleton.GetColor().g, FallingVisual.Skeleton.GetColor().b, 0.0f));
    }
}
