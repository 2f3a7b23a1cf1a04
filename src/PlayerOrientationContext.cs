/// <summary>
/// Carries one FaceRight flag set from the constructor argument.
/// </summary>
public class PlayerOrientationContext : EventContextBase {
    public PlayerOrientationContext(MyBehaviour source, bool right) : base(source) {
        FaceRight = right;
    }

    public bool FaceRight;
}
