/// <summary>
/// Event type for a change in secondary weapon ammunition; it carries no data of its own.
/// </summary>
public class SecondaryWeaponAmmoChangesEvent : EventBase { }
