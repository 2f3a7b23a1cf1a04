/// <summary>
/// Has four PlayerColliderSwapper.Collider2DSetting slots: standing, crouch, hanging and current.
/// The constructor fills none of them, so each keeps its default until assigned.
/// </summary>
public class ColliderInfoEventContext : EventContextBase {
    public ColliderInfoEventContext(MyBehaviour source) : base(source) {
    }

    public PlayerColliderSwapper.Collider2DSetting StandingSetting;
    public PlayerColliderSwapper.Collider2DSetting CrouchSetting;
    public PlayerColliderSwapper.Collider2DSetting HangingSetting;
    public PlayerColliderSwapper.Collider2DSetting Current;
}
