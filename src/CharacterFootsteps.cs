/*
 * Plays a surface-matched sound for each footstep and impact event. The ground tag arrives with
 * physics state change events and is cached; each footstep or impact then plays the clip set of
 * the first bundle whose MaterialTag equals that tag, ignoring case, on the matching audio source.
 * When no bundle matches, the first entry of the list is played instead.
 */
using UnityEngine;
using System.Collections.Generic;
using static SoundMasterControl;

public class CharacterFootsteps : MyBehaviour
{
    [System.Serializable]
    public class FootstepBundle 
    {
        [Tooltip("Sounds of footsteps")]
        public AudioSystem.SoundBundle[] FootstepSoundBundles;
        public AudioClipSet SoundSet;

        public string MaterialTag;
    }

    public List<FootstepBundle> FootstepSounds;

    public List<FootstepBundle> ImpactSounds;

    public AudioSource FootstepSoundSource;
    public AudioSource ImpactSoundSource;

    /// <summary>
    /// Ground tag from the latest physics state change; it stays null until the first such event
    /// arrives.
    /// </summary>
    string CurrentTag;
    int CurrentFootstepSoundIndex;

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<FootstepEvent>(OnFootstep); 
        Subscribe<ImpactEvent>(OnImpact);
        Subscribe<PhysicsStateChangesEvent>(OnPhysicsStateChange);
    }

    void OnPhysicsStateChange(EventContextBase context)
    {
        PhysicsStateChangesContext stateContext = context as PhysicsStateChangesContext;
        CurrentTag = stateContext.Tag;
    }

    void OnImpact(EventContextBase context)
    {
        bool played = false; 
        // Only the first matching bundle plays, so later entries with a duplicate tag are never
        // reached.
        for(int i=0; i < ImpactSounds.Count; i++){
            if(string.Compare(ImpactSounds[i].MaterialTag, CurrentTag, true) == 0)
            {
                ImpactSounds[i].SoundSet.PlaySound(ImpactSoundSource);
                played = true;
                break;
            } 
        }
        // Fallback to the first entry when no tag matched; the Count check keeps an empty list
        // from indexing out of range.
        if(!played && ImpactSounds.Count > 0){
            ImpactSounds[0].SoundSet.PlaySound(ImpactSoundSource);
        }
    }
    
    void OnFootstep(EventContextBase context)
    {
        bool played = false;
        for(int i=0; i < FootstepSounds.Count; i++){
            if(string.Compare(FootstepSounds[i].MaterialTag, CurrentTag, true) == 0)
            {
                FootstepSounds[i].SoundSet.PlaySound(FootstepSoundSource);
                played = true;
                break;
            } 
        }
        // Same fallback as for impacts: an unmatched tag plays entry 0, and an empty list plays
        // nothing.
        if(!played && FootstepSounds.Count > 0){
             FootstepSounds[0].SoundSet.PlaySound(FootstepSoundSource);
        }
    }
}
