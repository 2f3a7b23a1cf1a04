/*
 * Maps Ramirez's arc-shot toggle and graded-state events onto animator parameters. The arc toggle
 * is stored in ArcShooting and mirrored to the ArcShot bool. Graded-state entry sets AimGrade and
 * then Aiming, Shoot or Throw according to the state name.
 */
using Spine;

public class RamirezStateMachine : EnemyStateMachine
{
    /// <summary>
    /// Public copy of the last arc toggle, kept in step with the ArcShot parameter.
    /// </summary>
    public bool ArcShooting;

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<AIActorArcShootsEvent>(OnArcShoot);
    }

    private void OnArcShoot(EventContextBase context)
    {
        ToggleEventContext toggleContext = context as ToggleEventContext;
        ArcShooting = toggleContext.Toggle;
        StateController.SetBool("ArcShot", ArcShooting);
    }

    protected override void OnGradeStateEnter(EventContextBase context)
    {
        EnemyEnterGradedStateContext gradeContext = context as EnemyEnterGradedStateContext;
        // A state name other than aim, shoot or throw changes no parameter.
        switch (gradeContext.State)
        {
            case "aim":
                StateController.SetInteger("AimGrade", gradeContext.Grade);
                StateController.SetBool("Aiming", true);
                break;

            case "shoot":
                StateController.SetInteger("AimGrade", gradeContext.Grade);
                StateController.SetTrigger("Shoot");
                if (HasAimingVar) StateController.SetBool("Aiming", false);
                break;

            case "throw":
                StateController.SetInteger("AimGrade", gradeContext.Grade);
                StateController.SetTrigger("Throw");
                break;
        }
    }
}
