/// <summary>
/// Stores one Health int for a tagged object and writes it after the base tag and type id; the skip
/// method reads that int back.
/// </summary>
public class CoverData : SerializationDataBase
{
    public int Health;

    public CoverData(string tag) : base(tag)
    {
    }

    public override int TypeEnum => (int)LoadSave.SerializationTypeEnum.Cover;

    public override void Serialize(ES2Writer writer)
    {
        base.Serialize(writer);

        writer.Write<int>(Health);
    }

    public static void SkipReadingInherited(ES2Reader reader, int version)
    {
        reader.Read<int>();
    }
}
