/// <summary>
/// Stores a Health int and a ShotDown flag, written in that order after the base tag and type id;
/// the skip method reads an int then a bool.
/// </summary>
public class ShootableObjectData : SerializationDataBase
{
    public int Health;
    public bool ShotDown;

    public ShootableObjectData(string tag) : base(tag)
    {
    }

    public override int TypeEnum => (int)LoadSave.SerializationTypeEnum.Shootable;

    public override void Serialize(ES2Writer writer)
    {
        base.Serialize(writer);

        writer.Write<int>(Health);
        writer.Write<bool>(ShotDown);
    }

    public static void SkipReadingInherited(ES2Reader reader, int version)
    {
        reader.Read<int>();
        reader.Read<bool>();
    }
}
