/*
 * Handles InteractEvent by playing the general interact sound, then asking the rest of the program
 * for the current interaction state through an InteractInfoQueryEvent, and choosing a turn-on or
 * turn-off sound from the answer.
 */
using UnityEngine;
using GALDEVIO;

public class InteractSoundHandler : MyBehaviour
{
    public SoundMasterControl.AudioClipSet InteractSound, TurnOnSound, TurnOffSound;
    public AudioSource InteractSoundSource;

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        Subscribe<InteractEvent>(OnInteract);
    }

    void OnInteract(EventContextBase context)
    {
        // This is null when the event's source is not an InteractObjectControl.
        InteractObjectControl InteractedObject = context.Source as InteractObjectControl;

        if(InteractSound.AudioSet != null && InteractSound.AudioSet.Length > 0)
        {
            InteractSound.PlaySound(InteractSoundSource);
        }
        InteractInfoEventContext CurrentInteractInfoContext = new InteractInfoEventContext(this);
        Notify<InteractInfoQueryEvent>(CurrentInteractInfoContext);

        // Source is read back after Notify: null plays the turn-on sound, the interacted object
        // plays the turn-off sound, and anything else plays neither.
        if (null == CurrentInteractInfoContext.Source)
        {
            if (TurnOnSound.AudioSet != null && TurnOnSound.AudioSet.Length > 0)
            {
                TurnOnSound.PlaySound(InteractSoundSource);
            }
        }
        else if (CurrentInteractInfoContext.Source == InteractedObject)
        {
            if (TurnOffSound.AudioSet != null && TurnOffSound.AudioSet.Length > 0)
            {
                TurnOffSound.PlaySound(InteractSoundSource);
            }
        }
    }
}
