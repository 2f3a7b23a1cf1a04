/*
 * Keeps the game's skills, player weapons, explosives and tag-to-audio pairs, and answers event
 * requests by filling in the context objects it receives. A gun purchase is written into the
 * current profile, which is fetched through another event, and the new money total is then
 * broadcast. Loading a profile copies skill levels and ownership flags into the arrays. It then
 * waits until the player exists and has finished subscribing before sending one attachment event
 * for each skill visual that matches the skill's current level.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GALDEVIO;

public class UnlockableManager : MyBehaviour
{
    private static  UnlockableManager singleton;
    /// <summary>
    /// Assigning destroys the whole GameObject of the previously registered instance before storing
    /// the new one.
    /// </summary>
    public static   UnlockableManager Instance { get{return singleton;} set{if(singleton!=null) Destroy(singleton.gameObject);  singleton = value; } }

    public SkillBase[]                                   AllSkills;

    public WeaponBase[]                                  PlayerWeapons;
    /// <summary>
    /// Builds a new array on every read, holding the non-Default player weapons in their original
    /// order.
    /// </summary>
    public WeaponBase[]                     PurchasableWeapons
    {
        get
        {
            List<WeaponBase> result = new List<WeaponBase>();

            for (int i = 0; i < PlayerWeapons.Length; i++)
            {
                if(!PlayerWeapons[i].Default)
                {
                    result.Add(PlayerWeapons[i]);
                }
            }

            return result.ToArray();
        }
    }

    public DynamiteWeaponBasic[]                         ExplosiveWeapons;

    /// <summary>
    /// Returns the first EldoradoWeapon in PlayerWeapons, or null if there is none.
    /// </summary>
    public EldoradoWeapon                   EldoradoWeapon
    {
        get
        {
            for (int i = 0; i < PlayerWeapons.Length; i++)
            {
                if(PlayerWeapons[i] is EldoradoWeapon)
                    return PlayerWeapons[i] as EldoradoWeapon;
            }

            return null;
        }
    }

    public TagAudioPair[]                                TagAudioClips;

    public override void Start()
    {
        base.Start();
        // Instance is set in Start, so anything that reads it before then gets the old value or
        // null.
        Instance = this;

    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        Subscribe<RequestUnlockablesEvent>      (OnSkillRequest,    false);
        Subscribe<ItemIsPickedUpEvent>          (OnItemPickUp,      false);
        Subscribe<OnGunBoughtEvent>             (OnGunUnlock,       false);

        Subscribe<RequestUnlockedGunEvent>      (OnUnlockedRequest, false);
        Subscribe<OnGunConfirmedEvent>          (OnGunSelected,     false); 

        Subscribe<SetProfileDataEvent>          (OnSetProfileData,  false);

        Subscribe<RequestCollectibleAudioEvent> (OnCollectibleAudio,  false);
    }

    private void OnCollectibleAudio(EventContextBase context)
    {
        CollectibleAudioEventContext cont = context as CollectibleAudioEventContext;


        // The tag comparison ignores case, and the first match wins. If nothing matches, cont.Clip
        // is left as it was.
        for (int i = 0; i < TagAudioClips.Length; i++)
        {
            if (string.Compare(TagAudioClips[i].Tag, cont.CollectibleTag, true) == 0)
            {
                cont.Clip = TagAudioClips[i].Audio;
                return;
            }
        }
    }

    void OnSetProfileData(EventContextBase context)
    {
        RequestProfileEventContext cont = context as RequestProfileEventContext;

        SetProfileData(cont.Profile);
    }

    void OnGunSelected(EventContextBase context)
    {
        OnGunConfirmedEventContext cont = context as OnGunConfirmedEventContext;

        // A selected weapon that is not a ColtWeapon reaches PickPrimaryWeapon as null through the
        // as cast.
        GameControl.Instance.Player.WeaponControls.PickPrimaryWeapon(cont.SelectedWeapon as ColtWeapon);
    }

  
    void OnUnlockedRequest(EventContextBase context)
    {
        GunShopEventContext ctx = context as GunShopEventContext;

        List<ColtWeapon> weapons = new List<ColtWeapon>();

        // Collects only purchased ColtWeapons, in array order. Other weapon types are skipped even
        // when they are purchased.
        for (int i = 0; i < PlayerWeapons.Length; i++)
        {
            if(!(PlayerWeapons[i] is ColtWeapon))
                continue;

            if (PlayerWeapons[i].Purchased)
            {
                weapons.Add(PlayerWeapons[i] as ColtWeapon);
            }
        }

        ctx.AvailableWeapons = weapons.ToArray();
    }

    void OnGunUnlock(EventContextBase context)
    {
        OnGunBoughtEventContext cont = context as OnGunBoughtEventContext;

        // The current-profile handler fills profCont.Profile during the Notify call, and the lines
        // below rely on it being set once Notify returns.
        RequestProfileEventContext profCont = new RequestProfileEventContext(this, -1);

        Notify<CurrentProfileRequestEvent>(profCont, false);

        cont.BoughtWeapon.Purchased = true;

        Notify<AddTagEvent>(new TagEventContext(this, cont.BoughtWeapon.Tag), false);

        // Records ownership under the weapon's tag, so a later SetProfileData call marks the
        // weapon as Purchased again.
        profCont.Profile.WeaponsOwned[cont.BoughtWeapon.Tag] = true;

        // For example, 500 money and a cost of 150 leave 350, which is the value broadcast next.
        profCont.Profile.MoneyAmount -= cont.BoughtWeapon.MoneyCost;

        Notify<OnMoneyValueChangedEvent>(new OnMoneyValueChangedEventContext(this, profCont.Profile.MoneyAmount), false);

    }

    void OnItemPickUp(EventContextBase context)
    {
        ItemEventContext cont = context as ItemEventContext;

        // A pickup with no item object is ignored.
        if (cont.ItemObject == null)
            return;


        cont.ItemObject.OnItemPickUp(GameControl.Instance.Player);
    }

    void OnSkillRequest(EventContextBase context)
    {
        RequestUnlockablesEventContext cont = context as RequestUnlockablesEventContext;

        // The manager's own arrays are handed over, not copies, so receivers see and change the
        // same skill and weapon objects.
        cont.AllSkills   = AllSkills;

        cont.AllWeapons  = PlayerWeapons;
    }

    public void GiveDynamite()
    {
        // Only the first explosive weapon is ever given.
        if(ExplosiveWeapons != null && ExplosiveWeapons.Length > 0 && ExplosiveWeapons[0] != null)
        {
            GameControl.Instance.Player.WeaponControls.PickExplosiveWeapon(ExplosiveWeapons[0]);
        }
    }

    /// <summary>
    /// Only tags found in the profile are updated. Skills and weapons missing from it keep their
    /// current level or purchase flag.
    /// </summary>
    public void SetProfileData(PlayerProfileScript profile)
    {
        for (int i = 0; i < AllSkills.Length; i++)
        {
            if(profile.SkillsLevel.ContainsKey(AllSkills[i].Tag))
            {
                AllSkills[i].CurrentLevel = profile.SkillsLevel[AllSkills[i].Tag];
            }
        }

        for (int i = 0; i < PlayerWeapons.Length; i++)
        {
            if(profile.WeaponsOwned.ContainsKey(PlayerWeapons[i].Tag))
            {
                PlayerWeapons[i].Purchased = profile.WeaponsOwned[PlayerWeapons[i].Tag];
            }
        }

        // Attachment setup is deferred because the player may not exist, or may not be subscribed,
        // when profile data arrives.
        StartCoroutine(DelaySkillAttachmentSetup());

    }

    public void SetSkillAttachements()
    {
        for (int i = 0; i < AllSkills.Length; i++)
        {
            for (int j = 0; j < AllSkills[i].Visuals.Count; j++)
            {
                SkillBase.SkillAttachement s = AllSkills[i].Visuals[j];

                // Only visuals whose level exactly equals the current level are sent, so visuals
                // tied to lower levels are not applied.
                if(s.Level == AllSkills[i].CurrentLevel)
                    Notify<SetAttachmentEvent>(new SpineAttachmentEventContext(this, s.SlotName, s.AttachementName, GameControl.Instance.Player), false);

            }
        }
    }

    /// <summary>
    /// Gets the weapon by tag, works Weapons and explosives arrays
    /// </summary>
    /// <returns>The weapon by tag.</returns>
    /// <param name="tag">Tag.</param>
    public WeaponBase GetWeaponByTag(string tag)
    {
        // PlayerWeapons is searched before ExplosiveWeapons, so a tag present in both returns the
        // player weapon. This comparison is case-sensitive, unlike the audio tag lookup.
        for (int i = 0; i < PlayerWeapons.Length; i++)
        {
            if(string.Compare(tag, PlayerWeapons[i].Tag) == 0)
            {
                return PlayerWeapons[i];
            }
        }

        for (int i = 0; i < ExplosiveWeapons.Length; i++)
        {
            if (string.Compare(tag, ExplosiveWeapons[i].Tag) == 0)
            {
                return ExplosiveWeapons[i];
            }
        }

        return null;
    }

    IEnumerator DelaySkillAttachmentSetup()
    {
        // Polls once per physics step until the player exists and has finished subscribing, so the
        // SetAttachmentEvent notifications have a listener.
        while(GameControl.Instance.Player == null || !GameControl.Instance.Player.SubscribtionComplete)
        {
            yield return new WaitForFixedUpdate();
        }

        SetSkillAttachements();

    }

    /// <summary>
    /// Serializable so that TagAudioClips entries can be edited in the inspector.
    /// </summary>
    [System.Serializable]
    public class TagAudioPair
    {
        public string Tag;
        public AudioClip Audio;
    }

}
