/*
 * Bridges the Marshall enemy's gameplay events and its animator. Trishot, shotgun and battle-stage
 * events set the Trishot, ForceOutOfCover, ShotgunShot and BattleStage parameters. Graded-state
 * entry sets AimGrade plus Aiming, Shoot or Throw. In the other direction, named Spine animation
 * events become a ShotgunReleaseEvent, or a MarshallTrishotReleaseEvent carrying a gun offset of
 * -1, 0 or 1. MarshallWeaponController subscribes to both of those events.
 */
using Spine;

public class MarshallStateMachine : EnemyStateMachine
{
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<MarshallTrishotEvent>(OnTrishot);
        Subscribe<MarshallShotgunEvent>(OnShotgun);
        Subscribe<MarshallBattleStageChangeEvent>(OnStageChange);
    }

    /// <summary>
    /// Adds nothing to the base jump handling.
    /// </summary>
    protected override void OnJump(EventContextBase context)
    {
        base.OnJump(context);
    }

    private void OnStageChange(EventContextBase context)
    {
        IntEventContext intContext = context as IntEventContext;
        // The stage number goes into the animator unchecked, so any integer is accepted.
        StateController.SetInteger("BattleStage", intContext.IntValue);
    }

    private void OnShotgun(EventContextBase context)
    {
        // A shotgun request sets the cover-exit trigger together with the shot trigger, in that
        // order.
        StateController.SetTrigger("ForceOutOfCover");
        StateController.SetTrigger("ShotgunShot");
    }

    private void OnTrishot(EventContextBase context)
    {
        ToggleEventContext toggleContext = context as ToggleEventContext;
        StateController.SetBool("Trishot", toggleContext.Toggle);
    }

    protected override void OnGradeStateEnter(EventContextBase context)
    {
        EnemyEnterGradedStateContext gradeContext = context as EnemyEnterGradedStateContext;
        // A state name other than aim, shoot or throw leaves every parameter unchanged.
        switch (gradeContext.State)
        {
            case "aim":
                StateController.SetInteger("AimGrade", gradeContext.Grade);
                StateController.SetBool("Aiming", true);
                break;

            case "shoot":
                StateController.SetInteger("AimGrade", gradeContext.Grade);
                StateController.SetTrigger("Shoot");
                // Aiming is cleared on shoot only when HasAimingVar reports that the animator has
                // that parameter.
                if (HasAimingVar) StateController.SetBool("Aiming", false);
                break;

            case "throw":
                StateController.SetInteger("AimGrade", gradeContext.Grade);
                StateController.SetTrigger("Throw");
                break;
        }
    }

    protected override void Animation_Event(TrackEntry trackEntry, Spine.Event e)
    {
        base.Animation_Event(trackEntry, e);
        // Base handling runs first for every event. Matching is done on the event's ToString text.
        switch (e.ToString())
        {
            case "shotgun_shot":
                Notify<ShotgunReleaseEvent>(new EventContextBase(this), false);
                break;

            case "gunshot_1":
                // The integer is an offset that the weapon controller adds to TriShotAimingGrade.
                // The three gunshots pass -1, 0 and 1 in order.
                Notify<MarshallTrishotReleaseEvent>(new EnemyShootingEventContext(this, -1), false);
                break;

            case "gunshot_2":
                Notify<MarshallTrishotReleaseEvent>(new EnemyShootingEventContext(this, 0), false);
                break;

            case "gunshot_3":
                Notify<MarshallTrishotReleaseEvent>(new EnemyShootingEventContext(this, 1), false);
                break;
        }
    }
}
