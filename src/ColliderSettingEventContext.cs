/// <summary>
/// Wraps a single PlayerColliderSwapper.Collider2DSetting, which the constructor stores as
/// CurrentSetting.
/// </summary>
public class ColliderSettingEventContext : EventContextBase {
    public ColliderSettingEventContext(MyBehaviour source, PlayerColliderSwapper.Collider2DSetting setting) : base(source) {
        CurrentSetting = setting;
    }

    public PlayerColliderSwapper.Collider2DSetting CurrentSetting;
}
