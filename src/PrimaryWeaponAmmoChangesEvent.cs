/// <summary>
/// Event type for a change in primary weapon ammunition; it carries no data of its own.
/// </summary>
public class PrimaryWeaponAmmoChangesEvent : EventBase { }
