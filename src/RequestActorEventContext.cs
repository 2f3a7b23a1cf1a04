/// <summary>
/// Holds an Actor in Act. Enemy and Player cast it with as, so each returns null when Act is null
/// or not of that type.
/// </summary>
public class RequestActorEventContext : EventContextBase {
    public RequestActorEventContext(MyBehaviour source) : base(source) {
    }

    public EnemyActor Enemy {
        get { return Act as EnemyActor; }
    }

    public PlayerActor Player {
        get { return Act as PlayerActor; }
    }

    public Actor Act;
}
