/// <summary>
/// Carries a float Speed and a Slide flag, both set by the constructor.
/// </summary>
public class DodgeEventContext : EventContextBase {
    public DodgeEventContext(MyBehaviour source, float spd, bool slide) : base(source) {
        Speed = spd;
        Slide = slide;
    }

    public float Speed;
    public bool Slide;
}
