/*
 * Finds the nearest SectionsEnabler on its own object or an ancestor at start. When a player's
 * system hub enters its area, as reported to this hub as a child event, it tells that enabler it
 * was entered so that its Sections list is activated. Exits and objects without a player hub are
 * ignored.
 */
using UnityEngine;
using System.Collections.Generic;

public class SectionTrigger : SystemHub 
{
    public List<GameObject> Sections;

	private SectionsEnabler ParentEnabler;

	public override void Start () 
	{
		base.Start();
		FindParent();
	}
	
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        this.SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnAreaEnter, this, false);
    }
    
    private void OnAreaEnter(EventContextBase context)
    {
		AreaEventContext contextCasted = context as AreaEventContext;
		if(contextCasted.IsEntering && contextCasted.ObjectSystemHub != null)
	    {
			if(contextCasted.ObjectSystemHub is PlayerSystemHub)
			{
				// Requires that FindParent located an enabler.
				ParentEnabler.SectionEntered(this);
			}
			
	    }
    }
	
     public void FindParent()
    {
        // The search starts at this object's own transform, so an enabler on the same object is
        // found first.
        for(var currentTransform = transform; currentTransform != null; currentTransform = currentTransform.parent)
        {
            var currentParent = currentTransform.GetComponent<SectionsEnabler>();
            if(currentParent)
            {
                ParentEnabler = currentParent;
                break;
            }
        }
        if(!ParentEnabler)
        {
            Debug.Log("No Parent found.");
        }
    }
}
