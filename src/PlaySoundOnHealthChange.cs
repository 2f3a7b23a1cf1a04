/*
 * On each health change, picks the mapping with the lowest threshold that is still at or above the
 * current health fraction, and plays its sounds on the narrator source or on the local source.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class watches for healthchanges and plays back sounds accordingly
/// </summary>
public class PlaySoundOnHealthChange : MyBehaviour
{
    [System.Serializable]
    public class HealthSoundMapping
    {
        public SoundMasterControl.AudioClipSet Sounds;
        public bool NarratorLine;
        /// <summary>
        /// This is the upper bound of the band where the mapping applies, as a fraction of max
        /// health.
        /// </summary>
        [Range(0.0f, 1.0f)] public float HealthPercentage = 1.0f;
    }

    public List<HealthSoundMapping> HealthChangeSounds;

    public AudioSource SoundSource;

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        Subscribe<HealthChangesEvent>(OnHealthChange);
    }

    void OnHealthChange(EventContextBase context)
    {
        HealthChangesContext ConcreteContext = context as HealthChangesContext;

        float CurrentHealthPercentage = ConcreteContext.CurrentHealth / ConcreteContext.MaxHealth;

        HealthSoundMapping OverlappingAudioGroup = null;
        // It starts at 2.0, above any valid threshold, so that the first threshold at or above
        // health always wins. For example, with thresholds 1.0, 0.5 and 0.25 and health 40/100 =
        // 0.4, the choice is 0.5. With equal thresholds, the earlier entry stays because of the
        // strict less-than.
        float nearestPoint = 2.0f;
        for (int i = 0; i < HealthChangeSounds.Count; ++i)
        {
            if (CurrentHealthPercentage <= HealthChangeSounds[i].HealthPercentage && HealthChangeSounds[i].HealthPercentage < nearestPoint)
            {
                OverlappingAudioGroup = HealthChangeSounds[i];
                nearestPoint = OverlappingAudioGroup.HealthPercentage;
            }
        }

        if(OverlappingAudioGroup != null)
        {
            // If NarratorLine is set, the sound goes to the shared narrator source instead of
            // SoundSource.
            AudioSource ActualParticipant = OverlappingAudioGroup.NarratorLine ? SoundMasterControl.Instance.NarratorSource : SoundSource;
            OverlappingAudioGroup.Sounds.PlaySound(ActualParticipant);
        }
    }
}
