/// <summary>
/// Records whether a tagged respawn point is already taken, set at construction, and writes that
/// bool after the base tag and type id.
/// </summary>
public class RespawnPointData : SerializationDataBase
{
    public bool AlreadyTaken;

    public RespawnPointData(string tag, bool taken) : base(tag)
    {
        AlreadyTaken = taken;
    }

    public override int TypeEnum => (int)LoadSave.SerializationTypeEnum.RespawnPoint;

    public override void Serialize(ES2Writer writer)
    {
        base.Serialize(writer);

        writer.Write<bool>(AlreadyTaken);
    }

    public static void SkipReadingInherited(ES2Reader reader, int version)
    {
        reader.Read<bool>();
    }
}
