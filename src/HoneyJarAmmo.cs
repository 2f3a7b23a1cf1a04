/*
 * A throwable jar that explodes on contact and plays a break animation instead of an explosion.
 * When that animation completes, it calls LinksHoneyed if the slower found targets, or
 * JarBreaksEmpty if not, and then destroys itself. SetupSkillProperties takes the radius from the
 * skill and the damage source from the actor's arena.
 */
using UnityEngine;
using Spine.Unity;
using Spine;
using System;

public class HoneyJarAmmo : ThrowableExplosiveAmmo
{
    public SkeletonAnimation HoneyJarGraphics;
    public string IdleAnimation;
    public string BreakAnimation;
    public BattleSystemHub Battle;
    public Action LinksHoneyed;
    public Action JarBreaksEmpty;
    private bool EndCheck;
    private int TargetAmount;

    public override void Start() {
        // Does not call base.Start. The damager is taken from the children here.
        Damager = GetComponentInChildren<BattleArenaAreaDamager>();
        HoneyJarGraphics.AnimationState.SetAnimation(0, IdleAnimation, true);
        // Complete fires for whichever animation finishes, the looping idle included, so
        // AnimationFinish filters by EndCheck and the animation name.
        HoneyJarGraphics.AnimationState.Complete += AnimationFinish;
        EndCheck = false;
    }

    private void AnimationFinish(TrackEntry trackEntry) {
        if(EndCheck && trackEntry.Animation.Name == BreakAnimation) {
            
           BattleArenaAreaSlower slower = Damager as BattleArenaAreaSlower;
            // Requires Damager to be a BattleArenaAreaSlower and both actions to be assigned.
            if(slower.TargetsFound > 0) {
                LinksHoneyed();
            } else {
                JarBreaksEmpty();
            }
            Destroy(gameObject);
        }
    }

    public override void SetupSkillProperties(HoneyBombSkill skill, Actor actor) {
        base.SetupSkillProperties(skill, actor);
        ExplodeOnContact = true;

        // A damager already found in Start is kept.
        if (Damager == null) {
            Damager = GetComponentInChildren<BattleArenaAreaSlower>();
        }

        Battle = (actor.BattleArena as BattleSystemHub);
        Damager.Radius = skill.EffectRadius;
        Damager.SourceDamager = actor.BattleArena.SourceDamager;
    }

    public override void Explode(BattleSystemHub battle = null) {
        Damager.BattleArena = Battle;
        if (Damager != null) {
            // Damage is fixed at 2 here, whatever the skill's Damage is.
            Damager.Damage = 2;
            Damager.DealDamage();
        }

        MoveForceSolvedObject movement = GetComponent<MoveForceSolvedObject>();
        Destroy(movement);

        ExplosionSoundSource.Play();
        // EndCheck is armed before the break animation starts, so only that animation's completion
        // ends the jar.
        EndCheck = true;
        HoneyJarGraphics.AnimationState.SetAnimation(0, BreakAnimation, false);
    }
}
