/// <summary>
/// Records a tagged trigger's Triggered flag, set at construction, and writes it after the base tag
/// and type id; the skip method reads it back.
/// </summary>
public class TriggerData : SerializationDataBase
{
    public bool Triggered;

    public TriggerData(string tag, bool triggered) : base(tag)
    {
        Triggered = triggered;
    }

    public override int TypeEnum => (int)LoadSave.SerializationTypeEnum.Trigger;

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
