/// <summary>
/// Event data for an ammo change: the current ammo, the amount changed and the maximum. It also
/// records which character it concerns, Jack by default, and a full-reload flag that the
/// constructor sets to false.
/// </summary>
public class WeaponAmmoChangesContext : EventContextBase {

    public bool FullReload;
    public SecondaryPlayerCharacterSystemHub.CharacterType Character;

	public WeaponAmmoChangesContext(MyBehaviour eventSource, int currentAmmo, int change, int maxAmmo, SecondaryPlayerCharacterSystemHub.CharacterType character = SecondaryPlayerCharacterSystemHub.CharacterType.Jack) : base(eventSource)
	{
		this.CurrentAmmo = currentAmmo;
		this.Change = change;
		this.MaxAmmo = maxAmmo;
        this.Character = character;
        this.FullReload = false;
	}

	public int CurrentAmmo { get; set; }
	public int Change { get; set; }
	public int MaxAmmo { get; set; }

}
