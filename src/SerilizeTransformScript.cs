/*
 * Keeps a copy of an object's position, rotation and scale, refreshed at Start and on each
 * CheckpointTakenEvent, so saved data reflects the last checkpoint and not the live transform.
 * GetSerializationData packs that copy into a TransformData. LoadSerializedData reads it from a
 * reader and SetSerializedData takes it from a TransformData; both then write it back onto the
 * transform.
 */
using UnityEngine;

public class SerilizeTransformScript : MyBehaviour, ISerializeLevelObject
{

    public string serializationTag;
    public Vector3 PosToStore;
    public Quaternion RotToStore;
    public Vector3 ScaleToStore;

    public string SerializationTag
    {
        get
        {
            return serializationTag;
        }
    }

    public override void Start()
    {
        base.Start();

        PosToStore = transform.position;
        RotToStore = transform.rotation;
        ScaleToStore = transform.localScale;
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<CheckpointTakenEvent>(OnCheckpointTaken);
    }

    private void OnCheckpointTaken(EventContextBase context)
    {
        PosToStore = transform.position;
        RotToStore = transform.rotation;
        ScaleToStore = transform.localScale;
    }

    public SerializationDataBase GetSerializationData()
    {
        TransformData retrun = new TransformData(SerializationTag, PosToStore, RotToStore, ScaleToStore);

        return retrun;       
    }

    public void LoadSerializedData(ES2Reader reader)
    {
        // The reader must already be past the tag and type id, because these reads match only the
        // three values TransformData.Serialize writes after them.
        var TempPos = reader.Read<Vector3>();
        var TempRot = reader.Read<Quaternion>();
        var TempScale = reader.Read<Vector3>();

        PosToStore = TempPos;
        RotToStore = TempRot;
        ScaleToStore = TempScale;

        transform.position = PosToStore;
        transform.rotation = RotToStore;
        transform.localScale = ScaleToStore;
    }

    public void SetSerializedData(SerializationDataBase data)
    {
        TransformData loadData = data as TransformData;

        PosToStore = loadData.Position;
        RotToStore = loadData.Rotation;
        ScaleToStore = loadData.Scale;

        transform.position = PosToStore;
        transform.rotation = RotToStore;
        transform.localScale = ScaleToStore;
    }

    /// <summary>
    /// Does nothing; state is applied in the two load methods.
    /// </summary>
    public void OnLevelLoaded()
    {
        
    }
}
