/*
 * Turns the throwable explosive into a smoke pouch that loops an idle animation in flight. On
 * explosion it spreads a smoke area through its damager and plays the explosion animation. Only
 * when that animation finishes does it invoke PouchBreaks and remove itself. SetupSkillProperties
 * must run before Explode so the smoke area carries the skill's radius, turn count, damage and
 * thrower faction, and so Battle is available for the damager.
 */
using Component = UnityEngine.Component;
using GameObject = UnityEngine.GameObject;
using Spine;
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class SmokeBombAmmo : ThrowableExplosiveAmmo
{
    public string IdleAnimation;
    public BattleSystemHub Battle;
    public Action PouchBreaks;

    /// <summary>
    /// Replaces the parent start-up entirely: the explosion skeleton is hidden by deactivating its
    /// object rather than by zeroing its alpha.
    /// </summary>
    public override void Start()
    {
        Damager = gameObject.GetComponentInChildren<BattleArenaAreaDamager>();
        BurningAnimation.AnimationState.SetAnimation(0, IdleAnimation, true);
        ExplosionAnimation.AnimationState.Complete += AnimationFinish;
        ExplosionAnimation.gameObject.SetActive(false);
    }

    void AnimationFinish(TrackEntry trackEntry)
    {
        // Complete fires for every finished track entry, so the name check limits this handler to
        // the explosion animation.
        if (trackEntry.Animation.Name == ExplosionAnimationName)
        {
            BattleArenaAreaSmoker damager = Damager as BattleArenaAreaSmoker;
            PouchBreaks();
            Destroy(gameObject);
        }
    }

    public override void SetupSkillProperties(HoneyBombSkill skill, Actor actor)
    {
        base.SetupSkillProperties(skill, actor);
        ExplodeOnContact = true;

        var damager = GetComponentInChildren<BattleArenaAreaSmoker>();
        // Keeps a damager already found at start and falls back to the smoke component only when
        // none was found.
        if (Damager == null) {
            Damager = damager;
        }
        Damager.Radius = skill.EffectRadius;
        Damager.SourceDamager = actor.BattleArena.SourceDamager;
        // Turn count, damage and faction go to the smoke component found here, while the radius
        // goes to Damager, which may be a different child component.
        damager.TurnCount = skill.TurnCount;
        damager.Damage = skill.GetDamage(actor as PlayerActor);
        damager.ThrowerFaction = actor.Affiliation;
        damager.SourceDamager = actor.BattleArena.SourceDamager;
        Battle = actor.BattleArena;
    }

    public override void Explode(BattleSystemHub battle = null)
    {
        if (Damager != null)
        {
            Damager.BattleArena = Battle;
            Damager.DealDamage();
        }

        // Removing the force solver stops the pouch from moving while the smoke plays.
        var moveForcer = GetComponent<MoveForceSolvedObject>();
        Destroy(moveForcer);

        ExplosionSoundSource.Play();

        BurningAnimation.gameObject.SetActive(false);
        // Switching which skeleton object is active replaces the burning idle with the explosion.
        ExplosionAnimation.gameObject.SetActive(true);
        ExplosionAnimation.AnimationState.SetAnimation(0, ExplosionAnimationName, false);
    }
}
