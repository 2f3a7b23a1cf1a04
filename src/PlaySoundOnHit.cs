using UnityEngine;

public class PlaySoundOnHit : MyBehaviour
{
    public SoundMasterControl.AudioClipSet DamageSoundSet, DeathSoundSet, HealSoundSet, HitSoundSet;
    public AudioSource DamageSoundSource, DeathSoundSource, HealSoundSource, HitSoundSource;

    public AudioSystem.SoundBundle[] DamageSounds, DeathSounds, HealSounds, HitSounds;

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        
        Subscribe<HealthChangesEvent>(OnHealthChage);
    }

    void OnHealthChage(EventContextBase context)
    {
        HealthChangesContext ConcreteContext = context as HealthChangesContext;

        // Death takes priority, so a killing blow never plays the damage sound.
        if (ConcreteContext.CurrentHealth <= 0)
        {
            DeathSoundSet.PlaySound(DeathSoundSource);
        }
        else if(ConcreteContext.HealthChange < 0)
        {
            DamageSoundSet.PlaySound(DamageSoundSource);
        }
        else if (ConcreteContext.HealthChange > 0)
        {
            HealSoundSet.PlaySound(HealSoundSource);
        }
    }

    /// <summary>
    /// The class is also used for other animation events, like On Hit, etc.
    /// This provides it with access to OnHit, which will play back the given sounds
    /// </summary>
    public void OnHit()
    {
        HitSoundSet.PlaySound(HitSoundSource);
    }
}
