/// <summary>
/// Extends RequestActorEventContext with an IsCurrentActor flag that starts false.
/// </summary>
public class CurrentActorEventContext : RequestActorEventContext {
    public CurrentActorEventContext(MyBehaviour source) : base(source) {
    }

    public bool IsCurrentActor;
}
