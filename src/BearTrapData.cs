/*
 * Holds one BearTrapState for a tagged object, writes it as an int after the base tag and type id,
 * and can read and discard that int.
 */
using UnityEngine;

public class BearTrapData : SerializationDataBase
{
    public BearTrapSystemHub.BearTrapState State;

    public BearTrapData(string tag) : base(tag)
    {
    }

    public override int TypeEnum => (int)LoadSave.SerializationTypeEnum.BearTrap;

    public override void Serialize(ES2Writer writer)
    {
        base.Serialize(writer);

        writer.Write<int>((int)State);
    }

    public static void SkipReadingInherited(ES2Reader reader, int version)
    {
        reader.Read<int>();
    }
}
