/*
 * Switches between two particle systems as facing changes, so that only the one matching the
 * walking direction plays; the object starts facing right.
 */
using UnityEngine;

public class ParticleSystemFlipper : MyBehaviour
{
    public ParticleSystem WalkingToRightParticleSystem, WalkingToLeftParticleSystem;

    public override void Awake()
    {
        base.Awake();

        WalkingToLeftParticleSystem.Stop();
        WalkingToRightParticleSystem.Play();

        Subscribe<FacingChangesEvent>(OnFacingChanges);
    }

    void OnFacingChanges(EventContextBase context)
    {
        // A hard cast, so a context of another type throws here.
        FacingChangesContext ConcreteContext = (FacingChangesContext)context;

        if (ConcreteContext.FacingRight)
        {
            WalkingToLeftParticleSystem.Stop();
            WalkingToRightParticleSystem.Play();
        }
        else
        {
            WalkingToRightParticleSystem.Stop();
            WalkingToLeftParticleSystem.Play();
        }
    }
}
