/*
 * Sends one AddTagEvent carrying the whole TagsToAdd list when an object enters this area while
 * Taken is false.
 */
using System.Collections.Generic;
using UnityEngine;

public class AddTagTrigger : SystemHubBase
{
    public List<string> TagsToAdd;

	[HideInInspector]
	public bool Taken;

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        this.SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnAreaEnter, this);
    }

    private void OnAreaEnter(EventContextBase context)
    {
        var eventContext = context as AreaEventContext;
        if (eventContext.IsEntering && !Taken)
        {
            this.Notify<AddTagEvent>(new TagEventContext(this, TagsToAdd));
        }
    }
}
