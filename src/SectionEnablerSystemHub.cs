/*
 * Shows a set of scene objects while the player is inside its area and hides them when the player
 * leaves: each enter event activates every entry of SectionsToActivate and each exit event
 * deactivates every one. No state is kept, so repeated events just reapply the same active flag.
 */
using UnityEngine;

public class SectionEnablerSystemHub : SystemHub
{
    public GameObject[] SectionsToActivate;
    
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        this.SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnPlayerEnter, this);
    }

    private void OnPlayerEnter(EventContextBase context)
    {
        var ctx = context as AreaEventContext;
        // Only the player toggles the sections; other objects entering or leaving are ignored.
        if (!(ctx.ObjectSystemHub is PlayerSystemHub))
            return;

        if (ctx.IsEntering)
        {
            for (int i = 0; i < SectionsToActivate.Length; i++)
            {
                SectionsToActivate[i].SetActive(true);
            }
        }
        else
        {
            for (int i = 0; i < SectionsToActivate.Length; i++)
            {
                SectionsToActivate[i].SetActive(false);
            }
        }
    }
}
