/*
 * Snapshots position, rotation and scale for a tagged object and writes them as Vector3,
 * Quaternion, Vector3 after the base tag and type id.
 */
using UnityEngine;

public class TransformData : SerializationDataBase
{
    public Vector3 Position;
    public Quaternion Rotation;
    public Vector3 Scale;

    public TransformData(string tag, Vector3 pos, Quaternion rot, Vector3 scale) : base(tag)
    {
        Position = pos;
        Rotation = rot;
        Scale = scale;
    }

    public override int TypeEnum => (int)LoadSave.SerializationTypeEnum.Transform;

    public override void Serialize(ES2Writer writer)
    {
        base.Serialize(writer);

        writer.Write<Vector3>(Position);
        writer.Write<Quaternion>(Rotation);
        writer.Write<Vector3>(Scale);
    }

    /// <summary>
    /// Reads and discards the same three values in the order Serialize writes them; the version
    /// argument is unused.
    /// </summary>
    public static void SkipReadingInherited(ES2Reader reader, int version)
    {
        reader.Read<Vector3>();
        reader.Read<Quaternion>();
        reader.Read<Vector3>();
    }
}
