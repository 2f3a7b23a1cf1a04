using UnityEngine;

/// <summary>
/// This state represents a "Graded" attack. It means that an attacking state can have more that one "grade"
/// and permits you to chose an animation based on this grade.
/// </summary>
public class ArcShotGradedState : EnemyGradedState
{
    protected override void SetAnimation(int grade)
    {
        string animationToBuild = string.Empty;
        if (IsPrefix)
        {
            animationToBuild = BuildGradePart(grade) + StateAnimation;
        }
        else
        {
            animationToBuild = StateAnimation + BuildGradePart(grade);
        }

        ParentMachine.Animation.state.SetAnimation(0, animationToBuild, Loop);
    }

    /// <summary>
    /// Joins four signed numbers from grade-1 to grade+2; zero is written "-0" and positives get
    /// "+". For example grade 0 gives "-1-0+1+2".
    /// </summary>
    public string BuildGradePart(int grade)
    {
        string animationToReturn = string.Empty;
        for (int i = grade - 1; i < grade + 3; i++)
        {
            animationToReturn += (i == 0) ? ("-" + i) : (i < 0) ? i.ToString() : "+" + i;
        }
        return animationToReturn;
    }
}
