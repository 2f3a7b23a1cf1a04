/// <summary>
/// Copies a chest's state, respawn flag and interaction type when constructed, then writes them
/// after the base tag and type id.
/// </summary>
public class ChestData : SerializationDataBase
{
    public int CurrentState;
    public bool ShouldRespawn;
    public int InteractionType;

    public ChestData(string tag, ChestWithGenericItem chest) : base(tag)
    {
        CurrentState = chest.currentState;
        ShouldRespawn = chest.resetChestOnRespawn;
        InteractionType = chest.InteractControl.InteractType;
    }

    public override int TypeEnum => (int)LoadSave.SerializationTypeEnum.Chest;

    public override void Serialize(ES2Writer writer)
    {
        base.Serialize(writer);

        writer.Write<int>(CurrentState);
        writer.Write<bool>(ShouldRespawn);
        writer.Write<int>(InteractionType);
    }

    /// <summary>
    /// Reads int, bool, int to match the order Serialize writes them; any mismatch would shift
    /// every read that follows.
    /// </summary>
    public static void SkipReadingInherited(ES2Reader reader, int version)
    {
        reader.Read<int>();
        reader.Read<bool>();
        reader.Read<int>();
    }
}
