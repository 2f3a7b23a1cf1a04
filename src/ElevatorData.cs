/// <summary>
/// Stores a floor index and a float Y position, written in that order after the base tag and type
/// id; the skip method reads them back in the same order.
/// </summary>
public class ElevatorData : SerializationDataBase
{
    public int CurrentFloor;
    public float FloorY;

    public ElevatorData(string tag):base(tag)
    { }

    public override int TypeEnum => (int)LoadSave.SerializationTypeEnum.ElevatorManager;

    public override void Serialize(ES2Writer writer)
    {
        base.Serialize(writer);

        writer.Write<int>(CurrentFloor);
        writer.Write<float>(FloorY);
    }

    public static void SkipReadingInherited(ES2Reader reader, int version)
    {
        reader.Read<int>();
        reader.Read<float>();
    }
}
