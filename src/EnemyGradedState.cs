using UnityEngine;


/// <summary>
/// Grade modifier is added to animation names as a prefix, a suffix or in place of a "&lt;grade&gt;" placeholder (for example, "Turret+2", "Turret0" or "Turret-1").
/// </summary>
public class EnemyGradedState : EnemyState
{
    public bool IsPrefix;

    public bool UsesPlaceholder;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, UnityEngine.Animations.AnimatorControllerPlayable controller)
    {

        int grade = animator.GetInteger("AimGrade");

        if (ParentMachine != null)
        {
            SetAnimation(grade);
            ParentMachine.StateChanged(this);
        }
        else
        {
            InitStateMachine(animator);

            // If the controller is still missing, entry is stored and replayed later, because
            // Start order between objects is not fixed.
            if (ParentMachine == null)
            {
                ReEnterState = true;
                ReentryInfo = new EnemyState.ReEntryStructure() { Anim = animator, Index = layerIndex, ACP = controller, State = stateInfo };
                Debug.Log("Parent element is null. Seems like random order of calling Start procedures.");
            }
            else
            {
                SetAnimation(grade);
                ParentMachine.StateChanged(this);
            }
        }
 
    }

    /// <summary>
    /// redefining function to implement different approaches to setting animation, depending on grade
    /// </summary>
    protected virtual void SetAnimation(int grade)
    {

        string anim = string.Empty;
        // The placeholder setting is checked first, so it wins over IsPrefix when both are set.
        if(UsesPlaceholder)
        {
            // Positive grades get an explicit "+", zero and negatives use plain ToString, so grade
            // 2 gives "+2", 0 gives "0" and -1 gives "-1".
            anim = StateAnimation.Replace("<grade>", grade > 0 ? "+" + grade.ToString() : grade.ToString());
        }
        else if (IsPrefix)
        {
            anim = (grade > 0 ? "+" + grade.ToString() : grade.ToString()) + StateAnimation;

        }
        else
        {
            anim = StateAnimation + (grade > 0 ? "+" + grade.ToString() : grade.ToString());

        }

        // Always plays on Spine track 0, replacing whatever that track held.
        ParentMachine.Animation.state.SetAnimation(0, anim, Loop);
    }
}
