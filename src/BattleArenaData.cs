/*
 * Holds the saved state of a battle arena: whether it was cleared, plus a list of reinforced
 * actors and a list of standard actors, each with a portal index, an enemy index and a position.
 * Serialize writes the base data, then the cleared flag, and writes both actor lists only when
 * that flag is true. SkipReadingInherited reads the same flag and lists and throws them away, so
 * the two methods must keep the same layout.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleArenaData : SerializationDataBase
{
    public class ReinforcedActorsInfo
    {
        public int PortalIndex;
        public int EnemyIndex;
        public Vector2 Position;
    }

    public bool ArenaCleared;

    public List<ReinforcedActorsInfo> ReinforcedActors;
    public List<ReinforcedActorsInfo> StandardActors;

    public BattleArenaData(string tag) : base(tag) 
    {
        ReinforcedActors = new List<ReinforcedActorsInfo>();
        StandardActors = new List<ReinforcedActorsInfo>();
    }

    public override int TypeEnum
    {
        get
        {
            // Type code 1 is the value SolveReadSkipping maps to
            // BattleArenaData.SkipReadingInherited, so the two must stay equal.
            return 1;
        }
    }

    public void AddReinforcedActor(int portal, EnemyActor act)
    {
        // transform.position is a Vector3; assigning it to the Vector2 field keeps only x and y.
        ReinforcedActors.Add(new ReinforcedActorsInfo { PortalIndex = portal, EnemyIndex = act.ListIndex, Position = act.transform.position });
    }
    public void AddStandardActor(int index, EnemyActor act)
    {
        // Standard actors have no portal, so PortalIndex is set to -1; only EnemyIndex and
        // Position are serialized for them.
        StandardActors.Add(new ReinforcedActorsInfo { EnemyIndex = index, PortalIndex = -1,   Position = act.transform.position });
    }

    public override void Serialize(ES2Writer writer)
    {
        base.Serialize(writer);

        writer.Write(ArenaCleared);

        // When the arena is not cleared, nothing follows the flag, so a reader must stop right
        // after it, as SkipReadingInherited does.
        if (ArenaCleared)
        {
            writer.Write(ReinforcedActors.Count);
            for (int i = 0; i < ReinforcedActors.Count; i++)
            {
                writer.Write(ReinforcedActors[i].PortalIndex);
                writer.Write(ReinforcedActors[i].EnemyIndex);
                writer.Write(ReinforcedActors[i].Position);
            }

            // Standard actors leave out PortalIndex, so each entry has two values here against
            // three for a reinforced one.
            writer.Write(StandardActors.Count);
            for (int i = 0; i < StandardActors.Count; i++)
            {
                writer.Write(StandardActors[i].EnemyIndex);
                writer.Write(StandardActors[i].Position);
            }
        }
    }

    /// <summary>
    /// The version argument is not consulted; the layout read here is the same for every version.
    /// </summary>
    static public new void SkipReadingInherited(ES2Reader reader, int version)
    {
        bool temp = reader.Read<bool>();
        if(temp == false)
        {
            return;
        }
        int count = reader.Read<int>();
        for (int i = 0; i < count; i++)
        {
            reader.Read<int>();
            reader.Read<int>();
            reader.Read<Vector2>();
        }

        count = reader.Read<int>();
        for (int i = 0; i < count; i++)
        {
            reader.Read<int>();
            reader.Read<Vector2>();
        }
    }
}
