/// <summary>
/// Every record starts with its tag and then its type number, and the subclass fields follow; the
/// reader uses the type number to choose how many fields to read or skip.
/// </summary>
public class SerializationDataBase
{
    //NOTE
    //when wrting new child make sure the change to type enum
    //as well as the LOADSAVE.CS LoadFromPath
    //Serialization object spaunpoint LoadSave.cs
    //all of these are deemed important for keeping the code functional
    //!NOTE
    public string SerializableTag;

    public SerializationDataBase(string tag)
    {
        SerializableTag = tag;
    }

    public virtual int TypeEnum { get { return (int)LoadSave.SerializationTypeEnum.SerializationDataBase; } }

    public virtual void Serialize(ES2Writer writer)
    {
        // The tag goes first and the type second; every subclass relies on this prefix coming
        // before its own fields.
        writer.Write<string>(SerializableTag);
        writer.Write<int>(TypeEnum);
    }

    /// <summary>
    /// The base type has no fields of its own, so there is nothing to skip.
    /// </summary>
    public static void SkipReading(ES2Reader reader, int version)
    {
        //This will never get used, it is just here to fill out the
        //switch statement in load from path
    }
}
