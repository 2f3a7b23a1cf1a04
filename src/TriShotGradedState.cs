/*
 * Graded state whose animation name holds three consecutive grades around the requested one,
 * placed before or after StateAnimation.
 */
using UnityEngine;

public class TriShotGradedState : EnemyGradedState {

    protected override void SetAnimation(int grade)
    {
        string zone = string.Empty;
        if (IsPrefix)
        {
            zone = BuildGradePart(grade) + StateAnimation;
        }
        else
        {
            zone = StateAnimation + BuildGradePart(grade);
        }
        ParentMachine.Animation.state.SetAnimation(0, zone, Loop);
    }

    public string BuildGradePart(int grade)
    {
        string finalPart = string.Empty;
        // Covers grade-1 to grade+1, with zero written "-0" and positives given "+". So grade 0
        // gives "-1-0+1" and grade 1 gives "-0+1+2".
        for (int i = grade -1; i < grade + 2; i++)
        {
            finalPart += (i == 0 ? "-" + i.ToString() : (i < 0 ? i.ToString() : "+" + i.ToString()));
        }
        return finalPart;
    }
}
