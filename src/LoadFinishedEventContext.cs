/// <summary>
/// Hands over a PlayerProfileScript and a LevelCheckpointSystemHub together. ContinuedLoad stays
/// false unless cont is passed as true.
/// </summary>
public class LoadFinishedEventContext : EventContextBase {
    public LoadFinishedEventContext(MyBehaviour source, PlayerProfileScript profile, LevelCheckpointSystemHub checkpoint, bool cont = false) : base(source) {
        CurrentProfile = profile;
        CurrentCheckpoint = checkpoint;
        ContinuedLoad = cont;
    }

    public PlayerProfileScript CurrentProfile;
    public LevelCheckpointSystemHub CurrentCheckpoint;
    public bool ContinuedLoad;
}
