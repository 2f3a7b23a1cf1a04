/*
 * Drives a destructible object from health events: each health change maps the remaining health
 * percentage to one entry of healthStates, swaps the sprite, tells children the chosen index, and
 * plays a hit sound on damage. At zero health or below it hides the context menu, can make the
 * non-battle collider a trigger and move it to another layer, and deactivates the battle collider.
 * When Respawn is set, a respawn event undoes those death steps and is passed on to children.
 * Start caches the renderer, the child menu and the layer to restore, so it runs before any
 * handler needs them.
 */
using System;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using UnityEngine.SceneManagement;

//sets the base behaviour of objects that are of the type Destructible (e.g. breakable boxes)
public class BreakableObjectSystemHub : SystemHub
{
    /// <summary>
    /// One visual stage, used while the health percentage is at or below percentOfHealth; entries
    /// are scanned in array order, so their thresholds are expected to fall from first to last.
    /// </summary>
    [Serializable]
    public struct State
    {
        public int percentOfHealth;
        public Sprite stateSprite;
    }
    
    [Header("States")]
    public State[] healthStates;
    
    [Header("Death and respawn setup")] 
    [Tooltip("Should the collider be set as Trigger on death?")]
    public bool MakeColliderTriggerOnDeath;
    
    public Collider2D NonBattleCollider;
    public Collider2D BattleCollider;
    public bool Respawn;

    [Header("Sounds")] 
    public AudioSystem.SoundBundle HitSoundsBundle;
    public SoundMasterControl.AudioClipSet HitSounds;
    public AudioSource HitSoundSource;

    //Just the sprite renderer for this object
    [Tooltip("Just the sprite renderer for this object")] 
    protected SpriteRenderer spriteRenderer;
    
    private ContextMenu contextMenu;

    public bool ChangeLayerOnDeath = true;
    public string LayerToChangeTo = "Default";
    /// <summary>
    /// Layer written back to the non-battle collider's object on respawn.
    /// </summary>
    private int OriginalLayerId;

    public override void Start()
    {
        base.Start();

        spriteRenderer = GetComponent<SpriteRenderer>();
        contextMenu = transform.GetComponentInChildren<ContextMenu>();
        
        // The layer is read from the object that death re-layers, falling back to this object's
        // own layer when there is no non-battle collider.
        OriginalLayerId = NonBattleCollider != null ? NonBattleCollider.gameObject.layer : gameObject.layer;
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        this.Subscribe<RespawnStartsEvent>(OnRespawnStarts, this);

        //normal behaviour
        this.SubscribeAsChild<HealthChangesEvent>(OnHealthChanges);
        
        //forward all damage related to areas
        this.ForwardEventToChildren<DamageIsDealtToAreaEvent>();
        this.ForwardEvent<DamageIsDealtToAreaEvent>();
        
        //for the 'Interactable Object'
        this.ForwardEventToChildren<InputInteractEvent>();

        //for explosive object
        this.ForwardEvent<ExplosiveObjectExplodesEvent>();
        
        //listen to button trigger
        this.ForwardEvent<ButtonTriggerFiresEvent>();
    }

    private void OnHealthChanges(EventContextBase context)
    {
        HealthChangesContext ctx = (HealthChangesContext)context;
        if (ctx.CurrentHealth <= 0) //Dies
        {
            ToggleContextMenuActive(false);
            
            if (MakeColliderTriggerOnDeath && NonBattleCollider != null)
            {
                NonBattleCollider.isTrigger = true;
            }

            if (ChangeLayerOnDeath)
            {
                int LayerId = LayerMask.NameToLayer(LayerToChangeTo);
                
                if (NonBattleCollider != null)
                {
                    NonBattleCollider.gameObject.layer = LayerId;   
                }
            }


            if (BattleCollider != null)
            {
                BattleCollider.gameObject.SetActive(false);
            }
            
            Log(transform.name + ": breakable object has been completely destroyed.");
        }

        //current health percent
        ChangeStateWithRespectToHealth((int) ((float) ctx.CurrentHealth / (float) ctx.MaxHealth * (float) 100));

        // Only a negative change plays a hit sound; healing or a zero change is silent.
        if (ctx.HealthChange < 0)
        {
            HitSounds.PlaySound(HitSoundSource);
        }
    }

    private void OnRespawnStarts(EventContextBase context)
    {
        // Without Respawn the object stays destroyed, and its children are not told about the
        // respawn either.
        if (Respawn)
        {
            ToggleContextMenuActive(true);
            this.NotifyChildren<RespawnStartsEvent>(context);
            
            if (MakeColliderTriggerOnDeath && NonBattleCollider != null)
            {
                NonBattleCollider.isTrigger = false;
            }

            if (ChangeLayerOnDeath && NonBattleCollider != null)
            {
                NonBattleCollider.gameObject.layer = OriginalLayerId;
            }
            
            if (BattleCollider != null)
            {
                BattleCollider.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Scanning from index 0, keeps the last entry whose threshold is at or above the percent and
    /// stops at the first that is below it; if entry 0 is already below, index 0 stays. With
    /// thresholds 100, 50, 0 and health 30 of 100 the percent is 30, entries 0 and 1 match, entry 2
    /// ends the scan, so index 1 is used. The caller truncates the percent, so 2 of 3 gives 66.
    /// healthStates needs at least one entry, since index 0 is read in every case.
    /// </summary>
    private void ChangeStateWithRespectToHealth(int currentPercentOfHealth)
    {
        int lastStateIndex = 0;
        for (int i = 0; i < healthStates.Length; i++)
        {
            if (currentPercentOfHealth <= healthStates[i].percentOfHealth)
            {
                lastStateIndex = i;
            }
            else
            {
                break;
            }
        }
        
        this.NotifyChildren<ChangeHighlightStateEvent>(new ChangeHighlightStateEventContext(this, lastStateIndex));
        spriteRenderer.sprite = healthStates[lastStateIndex].stateSprite;
    }

    /// <summary>
    /// Does nothing when Start found no child menu; otherwise both the menu's enabled flag and its
    /// visibility follow the argument.
    /// </summary>
    private void ToggleContextMenuActive(bool isEnabled)
    {
        if (contextMenu != null)
        {
            contextMenu.MenuEnabled = isEnabled;
            contextMenu.ToggleShowHide(isEnabled);
        }
    }
}
