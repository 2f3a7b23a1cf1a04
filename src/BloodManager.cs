/*
 * Keeps the player's blood resource, a current value that gains cannot push past MaxBlood. Every
 * change is broadcast as a BloodAmountChangesEvent carrying the current value, the maximum and the
 * signed change. Gains come from blood events or BloodAdd, costs from confirmed skills, and
 * absolute values from level loads and respawn points. Other components obtain this instance
 * through a BloodManagerRequestEvent, and gains also spawn a notification whose sprite is looked
 * up by amount.
 */
using System.Collections.Generic;
using UnityEngine;

public class BloodManager : MyBehaviour
{
    /// <summary>
    /// Serializable pair so the amount-to-sprite table can be edited in the inspector, where Unity
    /// does not show a Dictionary.
    /// </summary>
    [System.Serializable]
    public class Pair
    {
        public int Key;
        public Sprite Value;
    }
    public int CurrentBlood;

    public int MaxBlood;

    [Tooltip("Sound of the bloodsuck")]
    public AudioSource BloodsuckAudioSource;
    // Sprites for notification
    public List<Pair> Bloodsprites = new List<Pair>();

    public override void Start()
    {
        base.Start();
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<BloodRecievedEvent>(OnBloodRecieved);
        Subscribe<SkillConfirmEvent>(OnSkillUsed);
        Subscribe<BloodManagerRequestEvent>(OnBloodManagerRequest);
        Subscribe<LevelLoadFinishedEvent>(OnLevelLoaded);
        Subscribe<BloodsuckSoundEvent>(OnBloodsuckSound);
        Subscribe<RespawnStartsEvent>(OnRespawn);
    }

    void OnRespawn(EventContextBase context)
    {
        var respawnContext = context as RespawnEventContext;
        // The change is the signed difference to the respawn point's stored blood, taken before
        // the overwrite. For example, 40 stored and 65 current gives -25.
        int change = respawnContext.CurrentlyActiveRespawnPoint.CurrentCondition.CurrentBlood - CurrentBlood;
        CurrentBlood = respawnContext.CurrentlyActiveRespawnPoint.CurrentCondition.CurrentBlood;
        NotifyBloodChange(change);
    }

    void OnBloodsuckSound(EventContextBase context)
    {
        BloodsuckAudioSource.Play();
    }

    void OnLevelLoaded(EventContextBase context)
    {
        LoadFinishedEventContext loadContext = context as LoadFinishedEventContext;
        // Only a fresh load resets blood to the checkpoint's stored value; a continued load keeps
        // the current amount.
        if (!loadContext.ContinuedLoad)
            BloodSet(loadContext.CurrentCheckpoint.ChildRespawnPoint.CurrentCondition.CurrentBlood);
    }

    void OnBloodManagerRequest(EventContextBase context)
    {
        BloodManagerEventContext bmContext = context as BloodManagerEventContext;

        bmContext.Blood = this;
    }

    void OnSkillUsed(EventContextBase context)
    {
        SkillEventContext skillContext = context as SkillEventContext;
        // The skill's cost is subtracted with no lower bound, so CurrentBlood can drop below zero.
        OnBloodUse(skillContext.Skill.BloodCost);
    }

    void OnBloodRecieved(EventContextBase context)
    {
        var bloodContext = context as BloodChangeEventContext;
        // The gain is clamped to the room left under MaxBlood. With a maximum of 100, current 90
        // and 25 received, possibleAdd is 10 and only 10 is added. The notification spawns only
        // when there was room, and its sprite is picked by the amount received, not the amount
        // added.
        int possibleAdd = MaxBlood - CurrentBlood;
        int actualAdd = possibleAdd > bloodContext.BloodAmount ? bloodContext.BloodAmount : possibleAdd;

        CurrentBlood += actualAdd;

        NotifyBloodChange(actualAdd);

        if(possibleAdd > 0)
        {
            NotifyBloodChange(actualAdd);
            Notify<NotificationSpawnEvent>(new NotificationContext(this, transform.position, NotificationSpawner.NotificationTypes.Bloodsucking, actualAdd.ToString(), GetBloodsprite(bloodContext.BloodAmount)));
        }

        // The score records the full amount received, even when the cap cut the gain.
        ScoreManager.Instance.RecordBloodRecieved(bloodContext.BloodAmount);
    }

    public void OnBloodUse(int amount)
    {
        CurrentBlood -= amount;
        NotifyBloodChange(-amount);
    }

    public void BloodSet(int amount)
    {
        CurrentBlood = amount;
        // The change is reported as 0 because the old value is not compared with the new one.
        NotifyBloodChange(0);
    }

    /// <summary>
    /// Applies the same clamped gain and notification as OnBloodRecieved, without recording a
    /// score.
    /// </summary>
    public void BloodAdd(int amount)
    {
        int possibleAdd = MaxBlood - CurrentBlood;
        int actualAdd = possibleAdd > amount ? amount : possibleAdd;

        CurrentBlood += actualAdd;

        NotifyBloodChange(actualAdd);

        if (possibleAdd > 0)
        {
            NotifyBloodChange(actualAdd);
            Notify<NotificationSpawnEvent>(new NotificationContext(this, transform.position, NotificationSpawner.NotificationTypes.Bloodsucking, actualAdd.ToString(), GetBloodsprite(amount)));
        }
    }

    public void NotifyBloodChange(int change)
    {
        Notify<BloodAmountChangesEvent>(new BloodAmountChangesContext(this, CurrentBlood, MaxBlood, change));
    }

    /// <summary>
    /// Linear search for an exact key; returns the first match when keys repeat, and null when no
    /// pair has that amount.
    /// </summary>
    public Sprite GetBloodsprite(int amount)
    {
        for (int i = 0; i < Bloodsprites.Count; i++)
        {
            if (Bloodsprites[i].Key == amount)
            {
                return Bloodsprites[i].Value;
            }
        }

        return null;
    }
}
