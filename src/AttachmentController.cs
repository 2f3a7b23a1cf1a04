/*
 * Shows, hides and switches Spine attachments in named slots of the player's skeleton when weapon,
 * slot and point-attachment events arrive. Every handler ends in SetAttachment, UnsetAttachment or
 * GetPointAttachment. Each of these finds a slot by comparing its lowercased data name with the
 * given name, and whichever runs first builds the Slots cache from the skin. The skeleton is
 * reached through IKBones, which is fetched once through a BoneRequestEvent. Weapon handlers first
 * raise a WeaponInfoRequestEvent to learn the primary, melee and explosive attachment names, then
 * draw or stow those attachments, and DelaySetup applies the starting stowed look after the first
 * fixed update.
 */
using System.Collections.Generic;
using System.Collections;
using Spine;
using Spine.Unity;
using UnityEngine;

public class AttachmentController : MyBehaviour
{
    /// <summary>
    /// Set by SetupSlots once Slots holds every skeleton slot, and checked before each lookup, so
    /// the cache is built on first use rather than at start.
    /// </summary>
    bool Setup;
    SkeletonBonesIK iKBones;
    public SkillBase SkillInUse;
    /// <summary>
    /// Attachments the skin defines for each slot, keyed by the skeleton's own Slot objects; filled
    /// once by SetupSlots and searched by SetAttachment when switching by name.
    /// </summary>
    public Dictionary<Slot, List<Attachment>> Slots = new Dictionary<Slot, List<Attachment>>();
    public PlayerStateSystemHub.StateNames[] CurrentState = new PlayerStateSystemHub.StateNames[2];

    /// <summary>
    /// Resolved lazily: the first read raises BoneRequestEvent with a request context that a
    /// listener fills in, and the result is cached so later reads skip the event. If the context
    /// comes back holding null, the request is repeated on the next read.
    /// </summary>
    private SkeletonBonesIK IKBones
    {
        get
        {
            if (iKBones == null)
            {
                IKScriptRequestContext context = new IKScriptRequestContext(this);
                Notify<BoneRequestEvent>(context);
                iKBones = context.SkeletonIKScript;
            }
            return iKBones;
        }
    }

    public override void Start()
    {
        base.Start();
        // The starting attachments are applied from a coroutine after the first fixed update, not
        // directly in Start.
        StartCoroutine(DelaySetup());
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<PlayerStateChangesEvent>(OnPlayerStateChange);
        Subscribe<SetAttachmentEvent>(OnAttachmentSet);
        Subscribe<WeaponAttachmentNormalEvent>(OnWeaponNormal);
        Subscribe<WeaponAttachmentBlurEvent>(OnWeaponBlur);
        Subscribe<WeaponAttachmentHolsterEvent>(OnWeaponHolster);
        Subscribe<DisableAttachmentSlotEvent>(OnSlotDisable);
        Subscribe<WeaponAttchementSlotRefreshEvent>(OnWeaponRefresh);
        Subscribe<SetPointAttachementEvent>(OnPointSet);
        Subscribe<GetPointAttachmentEvent>(OnPointGet);
        Subscribe<PlayerStopsUsingSkillEvent>(OnSkillStop);
    }

    /// <summary>
    /// Reuses whatever point attachment the guntips slot already shows, and switches the slot to
    /// the named attachment only if it shows none or a non-point one. The cast yields null when
    /// SetAttachment returns something that is not a PointAttachment, or finds no slot.
    /// </summary>
    void OnPointGet(EventContextBase context)
    {
        PointAttachmentEventContext PAContext = context as PointAttachmentEventContext;

        PointAttachment pointAttachment = GetPointAttachment("guntips");

        if(pointAttachment == null)
        {
            pointAttachment = SetAttachment("guntips", PAContext.PointAttchementName) as PointAttachment;
        }

        PAContext.Attachment = pointAttachment;
    }

    /// <summary>
    /// Unlike OnPointGet, this always switches guntips to the requested attachment first, then
    /// reads back what the slot now shows and logs its local X and Y to two decimals.
    /// </summary>
    void OnPointSet(EventContextBase context)
    {
        PointAttachmentEventContext PAContext = context as PointAttachmentEventContext;
        SetAttachment("guntips", PAContext.PointAttchementName);
        PointAttachment pointAttachment = GetPointAttachment("guntips");
        PAContext.Attachment = pointAttachment;
        Log("Guntips pos : "+ pointAttachment.X.ToString("0.00") +" , "+ pointAttachment.Y.ToString("0.00"));
    }

    /// <summary>
    /// The weapon info request is raised, but the filled context is not read afterwards; clearing
    /// SkillInUse is the local effect.
    /// </summary>
    void OnSkillStop(EventContextBase context)
    {
        WeaponInfoRequestEventContext wcontext = new WeaponInfoRequestEventContext(this);
        Notify<WeaponInfoRequestEvent>(wcontext);

        SkillInUse = null;
    }

    /// <summary>
    /// Stores the skill being used, then raises a weapon info request whose reply is not read here.
    /// </summary>
    void OnSkillStart(EventContextBase context)
    {
        SkillUsedEventContext skillContext = context as SkillUsedEventContext;
        SkillInUse = skillContext.TargetSkill;

        WeaponInfoRequestEventContext wcontext = new WeaponInfoRequestEventContext(this);
        Notify<WeaponInfoRequestEvent>(wcontext);
    }

    /// <summary>
    /// Moves one weapon type between weapon_drawn and its stow slot. Unholstering shows the
    /// weapon's attachment in weapon_drawn and empties the stow slot, and holstering does the
    /// reverse. The primary stow slot takes the attachment name plus _holster, the knife slot takes
    /// the plain melee name, and explosives have no stow slot. Any other weapon type changes
    /// nothing.
    /// </summary>
    void OnWeaponRefresh(EventContextBase context)
    {
        var refreshContext = context as RefreshEventContext;

        WeaponInfoRequestEventContext wcontext = new WeaponInfoRequestEventContext(this);
        Notify<WeaponInfoRequestEvent>(wcontext);

        switch (refreshContext.WeaponToRefresh)
        {
            case PlayerStateBase.WeaponTypes.PrimaryWeapon:
                if (refreshContext.Unholster)
                {
                    SetAttachment("weapon_drawn", wcontext.Primary.Weapon.AttachmentName);
                    UnsetAttachment("gun_holstered");
                }
                else
                {
                    UnsetAttachment("weapon_drawn");
                    SetAttachment("gun_holstered", wcontext.Primary.Weapon.AttachmentName + "_holster");
                }
                break;
            case PlayerStateBase.WeaponTypes.MeleeWeapon:
                if (refreshContext.Unholster)
                {
                    SetAttachment("weapon_drawn", wcontext.Melee.Weapon.AttachmentName);
                    UnsetAttachment("knife");
                }
                else
                {
                    UnsetAttachment("weapon_drawn");
                    SetAttachment("knife", wcontext.Melee.Weapon.AttachmentName);
                }
                break;
            case PlayerStateBase.WeaponTypes.ExplosiveWeapon:
                if (refreshContext.Unholster)
                {
                    SetAttachment("weapon_drawn", wcontext.Explosive.Weapon.AttachmentName);
                }
                else
                {
                    UnsetAttachment("weapon_drawn");
                }
                break;
        }
    }

    void OnPlayerStateChange(EventContextBase context)
    {
        var playerState = context as PlayerStateChangesContext;
        CurrentState = playerState.CurrentState;
    }

    /// <summary>
    /// Same holstering as the refresh handler's holster branch, but selected by
    /// WeaponDirectiveEventContext weapon types.
    /// </summary>
    void OnWeaponHolster(EventContextBase context)
    {
        WeaponAttachmentEventContext WAContext = context as WeaponAttachmentEventContext;

        WeaponInfoRequestEventContext wcontext = new WeaponInfoRequestEventContext(this);
        Notify<WeaponInfoRequestEvent>(wcontext);

        switch (WAContext.Type)
        {
            case WeaponDirectiveEventContext.WeaponTypes.PrimaryWeapon:
                UnsetAttachment("weapon_drawn");
                SetAttachment("gun_holstered", wcontext.Primary.Weapon.AttachmentName + "_holster");
                break;
            case WeaponDirectiveEventContext.WeaponTypes.MeleeWeapon:
                UnsetAttachment("weapon_drawn");
                SetAttachment("knife", wcontext.Melee.Weapon.AttachmentName);
                break;
            case WeaponDirectiveEventContext.WeaponTypes.ExplosiveWeapon:
                UnsetAttachment("weapon_drawn");
                break;
        }
    }

    /// <summary>
    /// Shows the blur variant, the attachment name plus _blur, in weapon_drawn for primary and
    /// melee weapons. Both branches empty gun_holstered, and explosives are left as they are.
    /// </summary>
    void OnWeaponBlur(EventContextBase context)
    {
        WeaponAttachmentEventContext WAContext = context as WeaponAttachmentEventContext;

        WeaponInfoRequestEventContext wcontext = new WeaponInfoRequestEventContext(this);
        Notify<WeaponInfoRequestEvent>(wcontext);

        switch (WAContext.Type)
        {
            case WeaponDirectiveEventContext.WeaponTypes.PrimaryWeapon:
                SetAttachment("weapon_drawn", wcontext.Primary.Weapon.AttachmentName + "_blur");
                UnsetAttachment("gun_holstered");
                break;
            case WeaponDirectiveEventContext.WeaponTypes.MeleeWeapon:
                SetAttachment("weapon_drawn", wcontext.Melee.Weapon.AttachmentName + "_blur");
                UnsetAttachment("gun_holstered");
                break;
            case WeaponDirectiveEventContext.WeaponTypes.ExplosiveWeapon:
                break;
        }
    }

    /// <summary>
    /// Puts the plain drawn attachment back, replacing a blur variant or a holstered look, and
    /// empties the matching stow slot; for explosives only weapon_drawn changes.
    /// </summary>
    void OnWeaponNormal(EventContextBase context)
    {
        WeaponAttachmentEventContext WAContext = context as WeaponAttachmentEventContext;

        WeaponInfoRequestEventContext wcontext = new WeaponInfoRequestEventContext(this);
        Notify<WeaponInfoRequestEvent>(wcontext);

        switch (WAContext.Type)
        {
            case WeaponDirectiveEventContext.WeaponTypes.PrimaryWeapon:
                SetAttachment("weapon_drawn", wcontext.Primary.Weapon.AttachmentName);
                UnsetAttachment("gun_holstered");
                break;
            case WeaponDirectiveEventContext.WeaponTypes.MeleeWeapon:
                SetAttachment("weapon_drawn", wcontext.Melee.Weapon.AttachmentName);
                UnsetAttachment("knife");
                break;
            case WeaponDirectiveEventContext.WeaponTypes.ExplosiveWeapon:
                SetAttachment("weapon_drawn", wcontext.Explosive.Weapon.AttachmentName);
                break;
        }
    }

    void OnSlotDisable(EventContextBase context)
    {
        SpineAttachmentEventContext SpineAttachmentEventContext = context as SpineAttachmentEventContext;
        UnsetAttachment(SpineAttachmentEventContext.SlotName);
    }

    void OnAttachmentSet(EventContextBase context)
    {
        SpineAttachmentEventContext SpineAttachmentEventContext = context as SpineAttachmentEventContext;
        SetAttachment(SpineAttachmentEventContext.SlotName, SpineAttachmentEventContext.AttachmentName);
    }

    /// <summary>
    /// Matches the slot by its lowercased data name against slotName unchanged, so slotName must
    /// already be lowercase. The attachment name is compared case-insensitively. For example,
    /// ("knife", "Dagger") finds a slot named Knife and a cached attachment named dagger. If no
    /// attachment matches, the slot keeps its current attachment and that is returned. If no slot
    /// matches, an error is logged and null is returned.
    /// </summary>
    Attachment SetAttachment(string slotName, string attachment)
    {
        if (!Setup)
        {
            SetupSlots();
        }

        Skeleton SKSkeleton = IKBones.SkeletonUtility.skeletonRenderer.Skeleton;
        Slot Slot = null;

        for (int i = 0; i < SKSkeleton.Slots.Count; i++)
        {
            if (SKSkeleton.Slots.Items[i].Data.name.ToLower().Equals(slotName))
            {
                Slot = SKSkeleton.Slots.Items[i];
                break;
            }
        }

        if (Slot == null)
        {
            LogError("No " + slotName + " slot found. Cannot proceed.");
            return null;
        }

        // SetupSlots added every slot of the skeleton under its Slot object, so this lookup finds
        // the slot while the skeleton's slot objects stay the ones that were cached.
        List<Attachment> slotAttachments = Slots[Slot];
        for (int i = 0; i < slotAttachments.Count; i++)
        {
            if (attachment.ToLower().Equals(slotAttachments[i].Name.ToLower()))
            {
                Slot.Attachment = slotAttachments[i];
                return slotAttachments[i];
            }
        }

        return Slot.Attachment;
    }

    /// <summary>
    /// Empties the first slot whose lowercased name equals slotName. An unknown name changes
    /// nothing and logs nothing.
    /// </summary>
    void UnsetAttachment(string slotName)
    {
        if (!Setup)
        {
            SetupSlots();
        }

        Skeleton SKSkeleton = IKBones.SkeletonUtility.skeletonRenderer.Skeleton;

        for (int i = 0; i < SKSkeleton.Slots.Count; i++)
        {
            if (SKSkeleton.Slots.Items[i].Data.name.ToLower().Equals(slotName))
            {
                SKSkeleton.Slots.Items[i].Attachment = null;
                break;
            }
        }
    }

    /// <summary>
    /// Builds the attachment cache by collecting, for every slot, all attachments the skin defines
    /// for it. It uses the skeleton's active skin, or the data asset's default skin when no skin is
    /// set. Dictionary.Add would throw on a second run because the same Slot keys are already
    /// present, so the Setup flag must keep this to one call.
    /// </summary>
    void SetupSlots()
    {
        Skeleton SKSkeleton = IKBones.SkeletonUtility.skeletonRenderer.Skeleton;

        Skin defaultSkin = SKSkeleton.Skin ?? IKBones.SkeletonUtility.skeletonRenderer.skeletonDataAsset.GetSkeletonData(true).DefaultSkin;

        for (int i = 0; i < SKSkeleton.Slots.Count; i++)
        {
            List<Attachment> attachments = new List<Attachment>();
            // The loop index i is passed as the skin's slot index for the i-th entry of the
            // skeleton's slot list.
            defaultSkin.FindAttachmentsForSlot(i, attachments);
            Slots.Add(SKSkeleton.Slots.Items[i], attachments);
        }

        Setup = true;
    }

    /// <summary>
    /// Uses the same lowercase name search as SetAttachment but only reads. It returns null for an
    /// unknown slot, and also when the slot is empty or shows something other than a
    /// PointAttachment.
    /// </summary>
    PointAttachment GetPointAttachment(string slotName)
    {
        if (!Setup)
        {
            SetupSlots();
        }

        Skeleton SKSkeleton = IKBones.SkeletonUtility.skeletonRenderer.Skeleton;
        Slot Slot = null;

        for (int i = 0; i < SKSkeleton.Slots.Count; i++)
        {
            if (SKSkeleton.Slots.Items[i].Data.name.ToLower().Equals(slotName))
            {
                Slot = SKSkeleton.Slots.Items[i];
                break;
            }
        }

        if (Slot == null)
        {
            return null;
        }

        return Slot.Attachment as PointAttachment;
    }

    /// <summary>
    /// After one fixed update, equips the default look from a weapon info request: weapon_drawn
    /// emptied, the primary weapon's _holster attachment in gun_holstered, and the melee weapon in
    /// knife.
    /// </summary>
    public IEnumerator DelaySetup()
    {
        yield return new WaitForFixedUpdate();
        WeaponInfoRequestEventContext context = new WeaponInfoRequestEventContext(this);
        Notify<WeaponInfoRequestEvent>(context);
        UnsetAttachment("weapon_drawn");
        SetAttachment("gun_holstered", context.Primary.Weapon.AttachmentName + "_holster");
        SetAttachment("knife", context.Melee.Weapon.AttachmentName);
    }
}
