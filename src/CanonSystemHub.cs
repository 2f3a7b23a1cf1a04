/*
 * A battle-arena cannon the player fires once. Use marks it Used, and Shoot fires a ball from the
 * tip bone through the attached DynamiteWeaponBasic at TargetAngle with TargetForce, focuses the
 * camera on it and plays the shoot animation. When that animation completes, the handler switches
 * to the destroyed idle. Finished is true while Shot is null, and OnShotDestroy clears Shot.
 * CalculateAngleAndForce searches forces and launch angles toward ShootTarget to fill TargetAngle
 * and TargetForce, which Shoot then uses.
 */
using System.Collections;
using Spine;
using Spine.Unity;
using UnityEngine;

public class CanonSystemHub:BattleArenaInteractableObject {

  [Header("Canon Properties")]
  public DynamiteWeaponBasic Weapon;
  public Transform ShootTarget;
  [HideInInspector]
  public float MinForce;
  [HideInInspector]
  public float MaxForce;
  [HideInInspector]
  public float ForceStep;
  [HideInInspector]
  public float MinAngle;
  [HideInInspector]
  public float MaxAngle;
  public float TargetAngle; //What we calculate in CalculateAngleAndForce
  public float TargetForce; //What we calculate in CalculateAngleAndForce
  public SkeletonUtilityBone CanonTipBone; //The End bone of the canon piece.
  public SkeletonUtilityBone CanonBodyBone; //The Body bone of the canon piece, orientation effects the calculation.
  public AudioSource ShootSoundSource;
  public SoundMasterControl.AudioClipSet ShootClipSet;
  public SkeletonAnimation Skeleton; //Skeleton to manipulate animations.
  public string ShootAnimation;
  public string DestroyedIdleAnimation;

  private Coroutine SafeCoroutine;
  /// <summary>
  /// Set when the shoot animation starts, so the Complete handler switches to the destroyed idle
  /// once after that one-shot animation and ignores later completions of the looping idle.
  /// </summary>
  private bool ShootAnimationSet;

  [ReadOnly]
  public bool Used;
  
  private CanonBallAmmo Shot;

  public override void Start()
  {
    base.Start();
    this.Skeleton.AnimationState.Complete += this.AnimationState_Complete;
  }

  private void AnimationState_Complete(TrackEntry trackEntry)
  {
    if (this.ShootAnimationSet)
    {
      this.ShootAnimationSet = false;
      this.Skeleton.AnimationState.SetAnimation(0, DestroyedIdleAnimation, true);
    }
  }

  protected override void SubscribeForEvents()
  {
    base.SubscribeForEvents();
  }

  public override bool CanUse(PlayerActor act)
  {
    // Usable only once, and only by an actor whose parent hub is a PlayerSystemHub.
    return !Used && act.ParentSystemHub is PlayerSystemHub;
  }

  public override void Use(PlayerActor act)
  {
    base.Use(act);
    Used = true;
    Shoot();
  }

  public override bool Finished()
  {
    return Shot == null;
  }

  public void OnShotDestroy(Ammo ammo)
  {
    // Stops the pending cleanup so it can't destroy the ball later. StopAllCoroutines also halts
    // any other coroutine running on this component.
    if(SafeCoroutine != null)
    {
      //stops coroutine to destroy ball.
      StopAllCoroutines();
      SafeCoroutine = null;
    }
    Shot = null;

    BattleArena.RefocusActor(null);
  }

  public void Shoot()
  {
    // The weapon's ThrowForce is swapped for TargetForce only for this fire call and restored
    // afterward, so other uses of the weapon keep their own force.
    float force = Weapon.ThrowForce;
    
    Weapon.ThrowForce = TargetForce;
    // When the cannon is mirrored with a negative x scale, the angle is reflected. For example, a
    // TargetAngle of 30 becomes 180 - 30 = 150 degrees.
    Quaternion targetRotation = Quaternion.Euler(0,0,transform.localScale.x > 0 ? TargetAngle : 180 - TargetAngle);

    ShootClipSet.PlaySound(this.ShootSoundSource);
    Transform shotTransform = Weapon.OnWeaponFire(CanonTipBone.transform.position,Actor.Factions.Player,targetRotation,false);
    Shot = shotTransform.GetComponent<CanonBallAmmo>();
    Shot.SourceDamager = BattleSystemHub.CurrentDamager.Player;
    Shot.Battle = BattleArena;
    Shot.OnShotDestroy = OnShotDestroy;

    //Notify Camera focus event to the shotTransform...
    Notify<CameraFocusTargetEvent>(new CameraTargetEventContext(this,Shot.transform,ProCamera2DController.CameraMode.FocusFixed,1f,false));

    //Restore the weapon's throw force.
    Weapon.ThrowForce = force;
    //Play animation...
    ShootAnimationSet = true;
    Skeleton.AnimationState.SetAnimation(0,ShootAnimation,false);

    // Kept so OnShotDestroy can tell whether the cleanup is still pending.
    SafeCoroutine = StartCoroutine(DestroyShotAfterTime());
  }

  public void CalculateAngleAndForce()
  {
    // Refines the body angle for up to 20 passes. Each pass rotates the body bone to the current
    // guess, so the tip position that CalculateAngles measures from follows that guess, then
    // searches for a matching angle.
    int iterations = 20;
    int index = 0;
    
    // Override mode makes the bone follow the transform set below instead of the animation.
    CanonBodyBone.mode = SkeletonUtilityBone.Mode.Override;
    float bodyZRotation = CanonBodyBone.transform.rotation.eulerAngles.z;

    while(index < iterations)
    {
      CanonBodyBone.transform.rotation = Quaternion.Euler(0,0,transform.localScale.x > 0 ? bodyZRotation : -bodyZRotation);
      //Offset Force calculations...
      if(ForceStep < 0.1f)
      {
        // A step below 0.1 is replaced by 1, which keeps the force loop from running too many
        // iterations.
        ForceStep = 1;
      }

      // 800 is a sentinel outside any atan result, which lies between -90 and 90 degrees. A value
      // above 500 afterwards means no force gave an angle strictly between MinAngle and MaxAngle.
      float angle = 800;
      float force = MinForce;
      float angleForce = MinForce;
      while(force < MaxForce)
      {
        float[] angles = CalculateAngles(force);
        if(angles != null)
        {
          for(int i = 0; i < angles.Length; i++)
          {
            // The steeper solution, angles[0], is checked first, so it wins when both are in
            // range.
            if(angles[i] < MaxAngle && angles[i] > MinAngle)
            {
              angle = angles[i];
              angleForce = force;
              break;
            }
          }
        }
        // The loop keeps going after a match, so later forces overwrite earlier ones. angleForce
        // keeps the force that produced the angle, since force ends at least at MaxForce.
        force += ForceStep;
      }
      //Breaks and reports no proper shooting spot found.
      if(angle > 500)
      {
        Debug.Log("No suitable angle force combination found.");
        break;
      }

      //Break if difference is less than threshold...
      if(bodyZRotation - angle < 0.5f)
      {
        //Assign target angle
        TargetForce = angleForce;
        TargetAngle = angle;
        break;
      }
      else //iterate...
      {
        // Otherwise the found angle becomes the next guess for the body rotation. If all 20 passes
        // end without settling, TargetAngle and TargetForce keep their old values.
        bodyZRotation = angle;
      }
      index++;
    }
  }

  public float[] CalculateAngles(float force)
  {
    // Solves the launch angle for speed v = force over horizontal distance x and height y under
    // gravity g: tan θ = (v² ± √(v⁴ − g(g x² + 2 y v²))) / (g x). rootOfForce holds force squared.
    float[] angles = new float[2];

    Vector3 distance = ShootTarget.position - CanonTipBone.transform.position;

    float rootOfForce = Mathf.Pow(force,2);
    float sign = Mathf.Sign(distance.x);
    float x = Mathf.Abs(distance.x);

    float gravity = Weapon.AmmoScript.Force.Gravity.magnitude;

    float test = Mathf.Pow(rootOfForce,2) - (2 * rootOfForce * distance.y + gravity * Mathf.Pow(x,2)) * gravity;

    // A negative discriminant means the target is out of reach at this force, and an x near zero
    // would divide by zero. Both cases return null, which the caller skips.
    if(test < 0 || Mathf.Approximately(x,0))
    {
      return null;
    }
    float sqrtTest = Mathf.Sqrt(test);
    
    angles[0] = Mathf.Atan((rootOfForce + sqrtTest)/(gravity * x)) * Mathf.Rad2Deg;
    angles[1] = Mathf.Atan((rootOfForce - sqrtTest)/(gravity * x)) * Mathf.Rad2Deg;
    return angles;
  }

  public IEnumerator DestroyShotAfterTime()
  {
    // Removes the ball if it still exists after the wait.
    yield return Timeline.WaitForSeconds(10f);

    if(Shot != null)
    {
      Destroy(Shot.gameObject);
    }
  }
}
