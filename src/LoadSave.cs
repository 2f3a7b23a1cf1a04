/// <summary>
/// Type numbers of the saved level-object records (SerializationDataBase.TypeEnum). The values
/// must match the cases of DataPersistanceManager.SolveReadSkipping, which reads them back.
/// </summary>
public static class LoadSave
{
    public enum SerializationTypeEnum
    {
        SerializationDataBase = 0,
        BattleArena = 1,
        BearTrap = 2,
        Chest = 3,
        Cover = 4,
        ElevatorManager = 5,
        RespawnPoint = 6,
        Shootable = 7,
        Transform = 8,
        TransportObject = 9,
        TrapBasic = 10,
        Trigger = 11,
    }
}
