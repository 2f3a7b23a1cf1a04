/*
 * Event context that starts a fresh LevelSaveData for the given checkpoint, with an empty,
 * non-null LevelObjects list ready to be appended to.
 */
using UnityEngine;

public class CheckpointTakenEventContext : EventContextBase
{
    public DataPersistanceManager.LevelSaveData SaveData;

    public CheckpointTakenEventContext(MyBehaviour source, LevelCheckpointSystemHub checkpoint) : base(source)
    {
        SaveData = new DataPersistanceManager.LevelSaveData();
        SaveData.LevelObjects = new System.Collections.Generic.List<SerializationDataBase>();
        SaveData.Checkpoint = checkpoint;
    }
}
