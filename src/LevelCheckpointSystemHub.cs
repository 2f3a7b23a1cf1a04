/*
 * Checkpoint that, when its child respawn point reports the player, shows a checkpoint
 * notification, marks the point taken, snapshots level state and passes the entry event on.
 * SaveData copies the HP captured by the respawn point, raises CheckpointTakenEvent, gathers
 * serialization data from every ISerializeLevelObject in a named scene and sends it with
 * SaveLevelStateEvent.
 */
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static RespawnPointSystemHub;

public class LevelCheckpointSystemHub : SystemHubBase
{
    public string CheckpointTag = "empty";
    public RespawnPointSystemHub ChildRespawnPoint;
    public int CurrentPlayerHP;
    public List<SerializationDataBase> SerializedObjects;

    public override void Start()
    {
        base.Start();
        SerializedObjects = new List<SerializationDataBase>();
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        ForwardEvent<PlayerWeaponInfoRequestEvent>(this);
        ForwardEvent<AddStarsToPlayerEvent>(this);
        ForwardEvent<NotificationSpawnEvent>(this);
        SubscribeAsChild<PlayerEntersRespawnPointEvent>(OnPlayerEnter, this);
    }

    private void OnPlayerEnter(EventContextBase context)
    {
        Notify<NotificationSpawnEvent>(new NotificationContext(this, GameControl.Instance.Player.transform.position,
            NotificationSpawner.NotificationTypes.Checkpoint, "CHECKPOINT", null));
        // Marking the point taken before SaveData makes its own serialized entry record it as
        // taken.
        ChildRespawnPoint.AlreadyTaken = true;
        SaveData();
        Notify<PlayerEntersRespawnPointEvent>(context);
    }

    public void SaveData()
    {
        CurrentPlayerHP = ChildRespawnPoint.CurrentCondition.CurrentHP;
        List<ISerializeLevelObject> serializables = Utilities.FindObjectsOfIType<ISerializeLevelObject>();
        CheckpointTakenEventContext context = new CheckpointTakenEventContext(this, this);
        Notify<CheckpointTakenEvent>(context);

        SerializedObjects.Clear();
        for (int i = 0; i < serializables.Count; i++)
        {
            // Every object found must be a MyBehaviour; ones whose scene has no name are skipped.
            if (string.IsNullOrEmpty((serializables[i] as MyBehaviour).gameObject.scene.name))
                continue;

            SerializedObjects.Add(serializables[i].GetSerializationData());
        }

        // Listeners of CheckpointTakenEvent run before the level objects are appended to the same
        // context.
        context.SaveData.LevelObjects.AddRange(SerializedObjects);

        Notify<SaveLevelStateEvent>(context);
    }
}
