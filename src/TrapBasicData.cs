/// <summary>
/// Stores one Triggered flag for a tagged object, written after the base tag and type id and read
/// back and discarded by the skip method.
/// </summary>
public class TrapBasicData : SerializationDataBase
{
    public bool Triggered;

    public TrapBasicData(string tag):base(tag)
    { }

    public override int TypeEnum => (int)LoadSave.SerializationTypeEnum.TrapBasic;

    public override void Serialize(ES2Writer writer)
    {
        base.Serialize(writer);

        writer.Write<bool>(Triggered);
    }

    public static void SkipReadingInherited(ES2Reader reader, int version)
    {
        reader.Read<bool>();
    }
}
