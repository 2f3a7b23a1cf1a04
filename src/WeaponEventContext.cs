/// <summary>
/// Event data naming up to three weapons: a Colt, an explosive and a melee weapon. Its seven
/// constructors cover every non-empty combination of the three. Any weapon not passed to a
/// constructor stays null, so a null field means that weapon was not supplied with the event.
/// Handlers therefore need to check each field before using it.
/// </summary>
public class WeaponEventContext : EventContextBase {
	public ColtWeapon Colt;
	public DynamiteWeaponBasic Explosive;
	public MeleeWeaponBasic Melee;

	public WeaponEventContext(MyBehaviour source, ColtWeapon colt) : base(source)
	{
		this.Colt = colt;
	}

	public WeaponEventContext(MyBehaviour source, DynamiteWeaponBasic dyna) : base(source)
	{
		this.Explosive = dyna;
	}

	public WeaponEventContext(MyBehaviour source, MeleeWeaponBasic melee) : base(source)
	{
		this.Melee = melee;
	}

	public WeaponEventContext(MyBehaviour source, ColtWeapon colt, DynamiteWeaponBasic dyna) : base(source)
	{
		this.Colt = colt;
		this.Explosive = dyna;
	}

	public WeaponEventContext(MyBehaviour source, ColtWeapon colt, MeleeWeaponBasic melee) : base(source)
	{
		this.Colt = colt;
		this.Melee = melee;
	}
	
	public WeaponEventContext(MyBehaviour source, ColtWeapon colt, DynamiteWeaponBasic dyna, MeleeWeaponBasic melee) : base(source)
	{
		this.Colt = colt;
		this.Explosive = dyna;
		this.Melee = melee;
	}
	
	public WeaponEventContext(MyBehaviour source, DynamiteWeaponBasic dyna, MeleeWeaponBasic melee) : base(source)
	{
		this.Explosive = dyna;
		this.Melee = melee;
	}
}
