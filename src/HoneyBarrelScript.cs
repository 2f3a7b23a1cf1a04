/*
 * Runs a barrel that, once destroyed, slows movement on the nav mesh around it. When a health
 * event reports zero or less, a completion handler is attached before SetState starts the
 * non-looping explosion animation. When a track completes, the handler detaches itself and
 * DeployHoney runs. DeployHoney gathers the waypoints within ExplosionRadius, gives a slow to each
 * Normal link whose two ends are both inside, and then has the battle's slow control display the
 * slows. Exploded blocks further health events until a respawn resets the state.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using Spine;

public class HoneyBarrelScript : MyBehaviour, ISerializeLevelObject {
	public int TileRadius = 2;
	public float ExplosionRadius = 3f;
	public string serializationTag;
	public bool Exploded = false;

	public int Slow;

	public SkeletonAnimation BarrelSkeleton;

	public string IdleAnimation;
	public string HitAnimation;
	public string ExplosionAnimation;
	public BarrelSystemHub ParentBarrel;

    public string SerializationTag {
        get {
            return serializationTag;
        }
    }

    // Use this for initialization
    public override void Start () {
        base.Start();
	}

    /// <summary>
    /// Editor preview that draws a yellow 2 by 1 cube at the midpoint of each link DeployHoney
    /// would slow. It returns early when the barrel hub, battle or nav mesh is missing.
    /// </summary>
    private void OnDrawGizmosSelected() {
		if (ParentBarrel == null || ParentBarrel.Battle == null || ParentBarrel.Battle.NavMesh == null) {
			return;
		}
		Color org = Gizmos.color;
		Gizmos.color = Color.yellow;
		List<NavigationMesh2D.Waypoint> wayPoints = new List<NavigationMesh2D.Waypoint>();
		for (int i = 0; i < ParentBarrel.Battle.NavMesh.NavMeshPoints.Count; i++) {
			NavigationMesh2D.Waypoint point = ParentBarrel.Battle.NavMesh.NavMeshPoints[i];
			if (IsInCircle(point.Position)) {
				wayPoints.Add(point);
			}
		}
		for (int i = 0; i < wayPoints.Count; i++) {
			for (int j = 0; j < wayPoints[i].Links.Count; j++) {
				if (wayPoints[i].Links[j].Setting.Type != NavigationMesh2D.LinkType.Normal) {
					continue;
				}
				NavigationMesh2D.Waypoint other = wayPoints[i].Links[j].Other(wayPoints[i]);
				if (wayPoints.Contains(other)) {
					Gizmos.DrawCube((wayPoints[i].Position + other.Position) / 2f, new Vector3(2f, 1f));
				}
			}
		}
	}


    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        this.Subscribe<HealthChangesEvent>(OnHealthChange);
        this.Subscribe<RespawnStartsEvent>(OnRespawn);
	}

    private void OnRespawn(EventContextBase context) {
		SetState(false);
	}
    
	private void OnHealthChange(EventContextBase context) {
        if (Exploded) {
			return;
		}
        HealthChangesContext changeContext = context as HealthChangesContext;
		if (changeContext.CurrentHealth <= 0) {
			// The handler is attached before SetState so that the explosion animation's own
			// completion is caught.
			BarrelSkeleton.AnimationState.Complete += AnimationFinished;
			SetState(true);
		} else if (changeContext.HealthChange < 0) {
			BarrelSkeleton.AnimationState.SetAnimation(0, HitAnimation, false);
		}
	}

	/// <summary>
	/// The handler unsubscribes first, so the honey is deployed only once per attachment.
	/// </summary>
	void AnimationFinished(TrackEntry trackEntry) {
		BarrelSkeleton.AnimationState.Complete -= AnimationFinished;
		DeployHoney();
    }

	/// <summary>
	/// The test is inclusive: with ExplosionRadius 3, a point exactly 3 units from the barrel
	/// counts as inside.
	/// </summary>
	public bool IsInCircle(Vector2 vec)
	{
		return ((Vector2)transform.position - vec).magnitude <= ExplosionRadius;
	}

	public void DeployHoney() {
		List<NavigationMesh2D.Waypoint> wayPoints = new List<NavigationMesh2D.Waypoint>();
		for (int i = 0; i < ParentBarrel.Battle.NavMesh.NavMeshPoints.Count; i++) {
			NavigationMesh2D.Waypoint point = ParentBarrel.Battle.NavMesh.NavMeshPoints[i];
			if (IsInCircle(point.Position)) {
				wayPoints.Add(point);
			}
		}
		// Only links of type Normal whose other end also lies in the circle get the slow. A link
		// leading out of the circle is left alone.
		for (int i = 0; i < wayPoints.Count; i++) {
			for (int j = 0; j < wayPoints[i].Links.Count; j++) {
				if (wayPoints[i].Links[j].Setting.Type != NavigationMesh2D.LinkType.Normal) {
					continue;
				}
				if (wayPoints.Contains(wayPoints[i].Links[j].Other(wayPoints[i]))) {
					ParentBarrel.Battle.SlowControl.AddSlow(wayPoints[i].Links[j], Slow, true);
				}
			}
		}
		ParentBarrel.Battle.SlowControl.ShowSlows();
	}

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
		ShootableObjectData data = new ShootableObjectData(serializationTag);
		Health health = this.GetComponentInChildren<Health>();
		data.Health = health.currentHealth;
		data.ShotDown = Exploded;
		return data;
	}

	public void SetSerializedData(SerializationDataBase data) {
		ShootableObjectData barrelData = data as ShootableObjectData;
		this.Notify<SetHealthEvent>(new HealthChangesContext(this, barrelData.Health));

		ParentBarrel.SetBroken = barrelData.ShotDown;
		Exploded = barrelData.ShotDown;
		SetState(barrelData.ShotDown);
	}

	/// <summary>
	/// Reads the int health and then the bool broken flag, in that order. SetState alone attaches
	/// no completion handler and never calls DeployHoney.
	/// </summary>
	public void LoadSerializedData(ES2Reader reader) {
		int health = reader.Read<int>();
		this.Notify<SetHealthEvent>(new HealthChangesContext(this, health));
		ParentBarrel.SetBroken = reader.Read<bool>();
		SetState(ParentBarrel.SetBroken);
	}

    public void OnLevelLoaded() {
        
    }
}
