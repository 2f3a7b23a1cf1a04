/// <summary>
/// Carries one integer profile index taken from the constructor.
/// </summary>
public class ProfileSelectedEventContext : EventContextBase {
    public ProfileSelectedEventContext(MyBehaviour source, int profile) : base(source) {
        ProfileIndex = profile;
    }

    public int ProfileIndex;
}
