/*
 * Respawn point that, when an area event arrives from its child while it is untaken and the player
 * is alive, records the player's HP, blood, dynamite and potion counts and announces
 * PlayerEntersRespawnPointEvent. It does not mark itself taken; AlreadyTaken is the only state it
 * saves and restores through its serialization methods.
 */
using Spine.Unity;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class RespawnPointSystemHub : SystemHub, ISerializeLevelObject
{
    public bool AlreadyTaken;
    public bool SpawnNotification = true;
    public PlayerCondition CurrentCondition;
    public string serializationTag;

    public string SerializationTag
    {
        get
        {
            return serializationTag;
        }
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnPlayerEnters, this);
    }

    private void OnPlayerEnters(EventContextBase context)
    {
        if (AlreadyTaken || GameControl.Instance.Player.PlayerHealth.currentHealth <= 0)
            return;

        WeaponInfoRequestEventContext weaponInfo = new WeaponInfoRequestEventContext(this);
        Notify<PlayerWeaponInfoRequestEvent>(weaponInfo);
        // The weapon request fills weaponInfo during Notify; with no explosive, the dynamite count
        // is stored as -1.
        CurrentCondition.CurrentDynamiteCount = weaponInfo.Explosive != null ? weaponInfo.Explosive.CurrentAmmo : -1;
        CurrentCondition.CurrentBlood = GameControl.Instance.Player.BloodManager.CurrentBlood;
        CurrentCondition.CurrentHP = GameControl.Instance.Player.PlayerHealth.currentHealth;
        CurrentCondition.CurrentPotionCount = GameControl.Instance.Player.Actor.HealthPotionAmount;

        Log("Player takes the respawn point " + name + " " + GetInstanceID());

        Notify<PlayerEntersRespawnPointEvent>(new PlayerEntersRespawnPointContext(this, this));
    }

    public SerializationDataBase GetSerializationData()
    {
        return new RespawnPointData(SerializationTag, AlreadyTaken);
    }

    public void SetSerializedData(SerializationDataBase data)
    {
        // Expects a RespawnPointData.
        AlreadyTaken = (data as RespawnPointData).AlreadyTaken;
    }

    public void LoadSerializedData(ES2Reader reader)
    {
        // Reads a single bool from the reader.
        AlreadyTaken = reader.Read<bool>();
    }

    public void OnLevelLoaded()
    {
    }

    /// <summary>
    /// Player state snapshot kept per respawn point; the checkpoint reads its HP when saving.
    /// </summary>
    [Serializable]
    public struct PlayerCondition
    {
        public int CurrentHP;
        public int CurrentBlood;
        public int CurrentDynamiteCount;
        public int CurrentPotionCount;
    }
}
