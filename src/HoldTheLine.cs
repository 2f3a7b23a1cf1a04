/*
 * On activation, makes the actor invulnerable for InvulnerabilityTurns, applies a taunt for
 * TauntTurns within AggroRange, and has the control end the skill after four seconds.
 */
using UnityEngine;
[CreateAssetMenu(fileName = "HoldTheLine", menuName = "Skills/HoldTheLine")]
public class HoldTheLine : SkillBase
{
    public float AggroRange = 40;
    public int InvulnerabilityTurns = 1;
    public int TauntTurns = 1;
    public override void OnActivation(Vector2 pos, Vector2 direction, SecondarySkillControl control)
    {
        base.OnActivation(pos, direction, control);
        control.SetInvulnerability(InvulnerabilityTurns);
        control.SetTauntEffect(TauntTurns, AggroRange);
        control.EndAfterTime(4f);
    }
}
