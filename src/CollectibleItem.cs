/*
 * Shows a pickable item whose taken state is kept in a shared tag store reached only through
 * events. Interacting adds CollectibleTag, hides the item and raises notification and taken
 * events, and OnLevelLoaded asks whether the tag is present to decide what to show. IsTaken caches
 * that answer and drives OnEnable, so a re-enabled object keeps the same look. IsStatic inverts
 * the visuals: a static item is hidden until taken and then loops StaticAnimation, while a normal
 * item loops IdleAnimation until taken and is then hidden. When the Spine animation state does not
 * exist yet, DelaySettingAnimation waits for it before applying an animation.
 */
using Spine;
using Spine.Unity;using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

/// <summary>
/// Collectible Item - When collected, will switch flipped and add a tag, the game keeps track of which switches
/// are flipped, those which reload game and reset the level will also remember.
/// </summary>
public class CollectibleItem : MyBehaviour,ISerializeLevelObject
{
    /// <summary>
    /// Key written to and queried from the tag store; also returned as SerializationTag, so it
    /// names this item in saves.
    /// </summary>
    public string CollectibleTag;    
    public string IdleAnimation;
    public string HoveredAnimation;
    public string StaticAnimation;
    public Sprite NotificationSprite;
    
    public SkeletonAnimation Graphics;
    /// <summary>
    /// Inverts which taken state shows the graphics; see the four branches in OnEnable and
    /// OnLevelLoaded.
    /// </summary>
    public bool IsStatic = false;
    /// <summary>
    /// When set, the tag is removed on Start and again on every level load, so the item shows as
    /// untaken and can be picked again.
    /// </summary>
    public bool ForceRepick = false;


    private InteractObjectControl InteractControl;

    /// <summary>
    /// Assigned only in OnLevelLoaded from the tag query, not on interaction; OnEnable reads it to
    /// pick visuals.
    /// </summary>
    private bool IsTaken = false;
    /// <summary>
    /// Handle to a pending DelaySettingAnimation run; cleared when that run finishes or when the
    /// object is disabled.
    /// </summary>
    private Coroutine AnimationCoroutine;    

    //Serializable
    public string SerializationTag
    {
        get
        {
            return CollectibleTag;
        }
    }

    public override void Start()
    {
        base.Start();

        if (ForceRepick)
            Notify<RemoveTagsEvent>(new TagEventContext(this, CollectibleTag));

        // AnimationState can still be null this early if the skeleton is not initialised, so the
        // coroutine waits for it instead; it is started only on an active object because Unity
        // refuses coroutines on inactive ones.
        if (Graphics.AnimationState != null)
        {
            Graphics.AnimationState.SetAnimation(0, IdleAnimation, true);
        }
        else
        {
            if(gameObject.activeInHierarchy) AnimationCoroutine = StartCoroutine(DelaySettingAnimation(IdleAnimation,true));
        }
        // First InteractObjectControl in the children, or null; after a pickup it is disabled so
        // the item cannot be used twice.
        InteractControl = GetComponentInChildren<InteractObjectControl>();
    }

    //Reset
    public override void OnEnable()
    {
        base.OnEnable();

        // Four cases from IsTaken and IsStatic: taken and static loops StaticAnimation, taken and
        // normal hides, untaken and static hides, untaken and normal loops IdleAnimation.
        if (IsTaken)
        {
            if (IsStatic)
            {
                Graphics.gameObject.SetActive(true);

                if (Graphics.AnimationState != null)
                {
                    Graphics.AnimationState.SetAnimation(0, StaticAnimation, true);
                }
                else
                {
                    if (gameObject.activeInHierarchy)
                        AnimationCoroutine = StartCoroutine(DelaySettingAnimation(StaticAnimation, true));
                }
            }
            else
            {
                Graphics.gameObject.SetActive(false);
            }
        }
        else
        {
            if (IsStatic)
            {
                Graphics.gameObject.SetActive(false);
            }
            else
            {
                Graphics.gameObject.SetActive(true);
                if (Graphics.AnimationState != null)
                {
                    Graphics.AnimationState.SetAnimation(0, IdleAnimation, true);
                }
                else
                {
                    if (gameObject.activeInHierarchy)
                        AnimationCoroutine = StartCoroutine(DelaySettingAnimation(IdleAnimation, true));
                }
            }
        }
    }

    public override void OnDisable()
    {
        base.OnDisable();

        // Stops any pending delayed animation so it cannot apply after the object is disabled; the
        // handle is cleared to match.
        StopAllCoroutines();
        AnimationCoroutine = null;
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        Subscribe<ButtonTriggerFiresEvent>(OnInteract);
        Subscribe<ObjectEntersOrExitsAreaEvent>(OnObjectEnter);
    }

    void OnObjectEnter(EventContextBase context)
    {
        // Assumes the area event carries an AreaEventContext; entering swaps to HoveredAnimation
        // and leaving restores IdleAnimation.
        AreaEventContext newcontext = context as AreaEventContext;
        if(newcontext.IsEntering)
        {
            Graphics.AnimationState.SetAnimation(0, HoveredAnimation, true);
        }
        else
        {
            Graphics.AnimationState.SetAnimation(0, IdleAnimation, true);
        }
    }
    
    void OnInteract(EventContextBase context)
    {
        // Nothing here checks IsTaken; repeat pickups are blocked only by disabling interaction in
        // the next step.
        Notify<SwitchFlippedEvent>(new EventContextBase(this));

        InteractControl.DisableInteract(true);      

        Notify<AddTagEvent>(new TagEventContext(this, CollectibleTag));

        Graphics.gameObject.SetActive(false);

        // The notification is spawned at the item's world position as an Item type, with empty
        // text and NotificationSprite as its picture.
        Notify<NotificationSpawnEvent>(new NotificationContext(this, transform.position, NotificationSpawner.NotificationTypes.Item, string.Empty, NotificationSprite));
        Notify<CollectibleTakenEvent>(new TagEventContext(this, CollectibleTag));
    }


    /// <summary>
    /// Only the tag is saved; whether it is taken lives in the tag store, so both load methods
    /// below do nothing.
    /// </summary>
    public SerializationDataBase GetSerializationData()
    {
        return new SerializationDataBase(CollectibleTag);
    }

    public void SetSerializedData(SerializationDataBase data)
    {      
      //Don't do anything, only save
    }

    public void LoadSerializedData(ES2Reader reader)
    {
        //Don't do anything, only save
    }

    /// <summary>
    /// Rebuilds visuals and interaction from the tag store; the answer to HasTagRequestEvent is
    /// read from the same context object after Notify returns.
    /// </summary>
    public void OnLevelLoaded() //Called by the serialization handler
    {       
        if (ForceRepick)
            Notify<RemoveTagsEvent>(new TagEventContext(this, CollectibleTag));

        TagEventContext context = new TagEventContext(this, CollectibleTag);                

        Notify<HasTagRequestEvent>(context);

        IsTaken = context.Response;

        // Every branch except untaken and normal also disables interaction: a taken item cannot be
        // picked again, and an untaken static item cannot be picked at all.
        if (context.Response) //is taken
        {
            if (IsStatic)
            {
                Graphics.gameObject.SetActive(true);

                if (Graphics.AnimationState != null)
                {
                    Graphics.AnimationState.SetAnimation(0, StaticAnimation, true);
                }
                else
                {
                    if (gameObject.activeInHierarchy)
                        AnimationCoroutine = StartCoroutine(DelaySettingAnimation(StaticAnimation, true));
                }

                if (InteractControl != null)
                    InteractControl.DisableInteract(true);
            }
            else
            {
                if (InteractControl != null)
                    InteractControl.DisableInteract(true);

                Graphics.gameObject.SetActive(false);
            }
        }
        else
        {
            if (IsStatic)
            {
                if (InteractControl != null)
                    InteractControl.DisableInteract(true);
                Graphics.gameObject.SetActive(false);
            }
            else
            {
                Graphics.gameObject.SetActive(true);
                if (Graphics.AnimationState != null)
                {
                    Graphics.AnimationState.SetAnimation(0, IdleAnimation, true);
                }
                else
                {
                    if (gameObject.activeInHierarchy)
                        AnimationCoroutine = StartCoroutine(DelaySettingAnimation(IdleAnimation, true));
                }
            }
        }
    }

    /// <summary>
    /// Polls once per fixed update until Spine has created the AnimationState, then applies the
    /// animation on track 0; if the object is disabled first, OnDisable stops the run and nothing
    /// is applied.
    /// </summary>
    public IEnumerator DelaySettingAnimation(string name, bool loop)
    {
        while (Graphics.AnimationState == null)
            yield return new WaitForFixedUpdate();

        Graphics.AnimationState.SetAnimation(0, name, loop);

        AnimationCoroutine = null;
    }
}
