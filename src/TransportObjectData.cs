/*
 * Captures whether a group of transported objects has moved, plus each object's world position
 * taken from the trigger's loadout at construction. Serialize writes the flag, the count, and then
 * one Vector3 per object.
 */
using UnityEngine;

public class TransportObjectData : SerializationDataBase
{
    public Vector3[] ObjectPositions;
    public bool Moved;
    public int ObjectCount;

    public TransportObjectData(string tag, TransportObjectTrigger mover) : base(tag)
    {
        Moved = mover.ObjectsTransfered;
        ObjectCount = mover.Loadout.Count;
        ObjectPositions = new Vector3[ObjectCount];
        for(int i=0; i<ObjectCount; i++)
        {
            ObjectPositions[i] = mover.Loadout[i].Object.position;
        }
    }

    public override int TypeEnum => (int)LoadSave.SerializationTypeEnum.TransportObject;

    public override void Serialize(ES2Writer writer)
    {
        base.Serialize(writer);

        writer.Write<bool>(Moved);
        writer.Write<int>(ObjectCount);
        for(int i=0; i< ObjectPositions.Length; i++)
        {
            writer.Write<Vector3>(ObjectPositions[i]);
        }
    }

    public static void SkipReadingInherited(ES2Reader reader, int version)
    {
        reader.Read<bool>();

        // The stored count decides how many Vector3 values follow, so the loop reads exactly that
        // many.
        int count = reader.Read<int>();

        for (int i = 0; i < count; i++)
        {
            reader.Read<Vector3>();
        }
    }
}
