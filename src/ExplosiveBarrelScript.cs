/*
 * Runs a barrel that explodes once when its health reaches zero. Health events drive it: a drop
 * that leaves health above zero plays the hit animation and then returns to looping idle. Zero or
 * below marks the barrel broken through SetState and fires Explode, which fills the area damager
 * from this barrel's values and the battle's source damager before dealing damage. Exploded blocks
 * every later health event until a respawn clears it. The serialization methods store and restore
 * health and the exploded flag.
 */
using UnityEngine;
using Spine.Unity;
using Spine;

public class ExplosiveBarrelScript : MyBehaviour, ISerializeLevelObject {
	public int Damage = 2;
	public float Radius = 4f;
	public BattleArenaAreaDamager Damager;

	public string serializationTag;

	public SkeletonAnimation BarrelSkeleton;
	public bool Exploded = false;

	public string IdleAnimation;
	public string HitAnimation;
	public string ExplosionAnimation;

    /// <summary>
    /// This is null when the hub this object belongs to is not a BarrelSystemHub.
    /// </summary>
    public BarrelSystemHub ParentBarrel {
        get {
            return ParentSystemHub as BarrelSystemHub;
        }
    }

    public string SerializationTag {
        get {
            return serializationTag;
        }
    }

    // Use this for initialization
    public override void Start () {		
        base.Start();
	}

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        this.Subscribe<HealthChangesEvent>(OnHealthChange);
        this.Subscribe<RespawnStartsEvent>(OnRespawnStart);
	}

    private void OnRespawnStart(EventContextBase context) {
		SetState(false);
	}
    
	private void OnHealthChange(EventContextBase context) {
        if (Exploded) {
			return;
		}
        HealthChangesContext changeContext = context as HealthChangesContext;
		if (changeContext.CurrentHealth <= 0) {
			SetState(true);
			Explode();
			BarrelSkeleton.state.SetAnimation(0, ExplosionAnimation, false);
		} else if (changeContext.HealthChange < 0) {
			BarrelSkeleton.AnimationState.SetAnimation(0, HitAnimation, false);
			BarrelSkeleton.AnimationState.AddAnimation(0, IdleAnimation, true, 0);
		}
	}

	public void Explode() {
		Damager.Damage = Damage;
		Damager.Radius = Radius;
		Damager.DamageType = Ammo.DamageType.Explosion;
		Damager.BattleArena = ParentBarrel.Battle;
		Damager.SourceDamager = Damager.BattleArena.SourceDamager;
		Damager.DealDamage();
	}

	/// <summary>
	/// Keeps the hub's broken flag and Exploded in step and picks the animation. It never deals
	/// damage, so restoring a broken barrel from saved data does not set off the explosion again.
	/// </summary>
	public void SetState(bool broken) {
		ParentBarrel.SetBroken = broken;
		Exploded = broken;
		if (broken) {
			BarrelSkeleton.AnimationState.SetAnimation(0, ExplosionAnimation, false);
		} else {
			BarrelSkeleton.AnimationState.SetAnimation(0, IdleAnimation, true);
		}
	}

	public SerializationDataBase GetSerializationData() {
		ShootableObjectData data = new ShootableObjectData(SerializationTag);
		Health health = this.GetComponentInChildren<Health>();
		data.Health = health.currentHealth;
		data.ShotDown = Exploded;
		return data;
	}

	public void SetSerializedData(SerializationDataBase data) {
		ShootableObjectData barrelData = data as ShootableObjectData;
		this.Notify<SetHealthEvent>(new HealthChangesContext(this, barrelData.Health));

		Exploded = barrelData.ShotDown;
		SetState(Exploded);
	}

	/// <summary>
	/// Reads an int health and then a bool exploded flag, so the stored data must be written in
	/// that order.
	/// </summary>
	public void LoadSerializedData(ES2Reader reader) {
		int health = reader.Read<int>();
		this.Notify<SetHealthEvent>(new HealthChangesContext(this, health));

		Exploded = reader.Read<bool>();
		SetState(Exploded);
	}

    public void OnLevelLoaded() {
        
    }
}
