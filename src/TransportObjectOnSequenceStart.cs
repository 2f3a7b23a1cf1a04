/*
 * Moves an object to a fixed point once, when a SetActorToSequencer on the same object raises
 * MoveEnd, and saves that it has done so. Without that sibling component it is deactivated in
 * Start and moves nothing. Loading a saved triggered state places the object at the point
 * directly.
 */
using UnityEngine;

/// <summary>
/// Use this component to Transport an object on a sequence start.
/// </summary>

public class TransportObjectOnSequenceStart : MyBehaviour, ISerializeLevelObject
{
    public Transform Object;
    public Vector3 Point;

    [ReadOnly]
    public bool Active = true;
    public bool Triggered = false;

    public string serializationTag;
    public string SerializationTag
    {
        get { return serializationTag; }
    }

    #region Unity Funcitons
    public override void Start()
    {
        base.Start();
        SetActorToSequencer temp = GetComponent<SetActorToSequencer>();
        if (temp != null)
        {
            temp.MoveEnd += Transfer;
        }
        else
        {
            Active = false;
        }
    }
    #endregion

    #region ISerializeLevelObject

    public SerializationDataBase GetSerializationData()
    {
        return new TrapBasicData(serializationTag)
        {
            Triggered = Triggered
        };
    }

    /// <summary>
    /// Active is not saved; placing the object here clears it again.
    /// </summary>
    public void LoadSerializedData(ES2Reader reader)
    {
        Triggered = reader.Read<bool>();
        if (Triggered && Object != null)
        {
            Object.position = Point;
            Active = false;
        }
    }

    public void OnLevelLoaded()
    {
    }

    public void SetSerializedData(SerializationDataBase data)
    {
        TrapBasicData trapData = data as TrapBasicData;
        Triggered = trapData.Triggered;
        if (Triggered && Object != null)
        {
            Object.position = Point;
            Active = false;
        }
    }


    #endregion

    #region Public Functions
    /// <summary>
    /// Active and Triggered both block repeats, so the object is moved at most once for a given
    /// level state.
    /// </summary>
    public void Transfer()
    {
        if (!Active || Triggered)
        {
            return;
        }
        Triggered = true;
        Object.position = Point;
        Active = false;
    }

    #endregion


}
