/*
 * Describes a weapon as an asset: its name, cost, ammo limits, button sprites, attachment names,
 * unholster sounds and secondary-fire stats. The attribute getters and fire and reload hooks are
 * virtual, and their base versions return zero, false or null or do nothing, so subclasses supply
 * the real behaviour.
 */
using UnityEngine;

public class WeaponBase : ScriptableObject
{
	public string WeaponName;
	public string Tag;
	public int MoneyCost;
	public int MaxAmmo;

	public Sprite PrimaryShootActiveSprite;
	public Sprite PrimaryShootInactiveSprite;

	public string AttachmentName;
	public Vector2 GunTipOffset;
	public string AimAttachmentName;

	public bool Default;
	public bool Purchased;

	public AudioSystem.SoundBundle UnholsterSoundBundle;
	public AudioClip UnholsterSound;


	[Header("Secondary Fire")]
	public int PrimaryAmmoUsed = -1;
	public int MaxSecondaryAmmo;
	public int SecondaryShotCount;
	public int SecondaryShotDamage;

	public Sprite SecondaryShootActiveSprite;
	public Sprite SecondaryShootInactiveSprite;

	public string SecondaryLocalizationTag;

	public virtual int PowerAttribute { get { return 0; } }
	public virtual int AccurancyAttribute { get { return 0; } }
	public virtual int StabilityAttribute { get { return 0; } }
	public virtual bool HasSecondaryAttack { get { return false; } }

	//Return the point where we should put the gun smoke effect.  At the very least.
	public virtual Transform OnWeaponFire(Vector3 originPoint, Actor.Factions faction, 
		Quaternion rotation, bool shake = false)
	{
		return null;
	}

	public virtual Transform[] OnSecondaryFire(Vector3 originPoint, Actor.Factions faction,
		Quaternion rotation, bool shake = false)
	{
		// Returns an array so a secondary attack can report several points; the base version
		// returns null.
		return null;
	}

	public virtual Transform[] OnWeaponFireMultiple(Vector3 originPoint, Actor.Factions faction,
		Quaternion rotation, bool shake = false)
	{
		return null;
	}

	public virtual void OnReload(int number)
	{

	}

}
