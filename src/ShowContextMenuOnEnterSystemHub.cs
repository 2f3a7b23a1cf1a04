/*
 * Shows the assigned ContextMenu when an object enters this hub's area and hides it when the
 * object leaves, listening as a child of this hub.
 */
using UnityEngine;

public class ShowContextMenuOnEnterSystemHub : SystemHubBase
{
    public ContextMenu Menu;

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnObjectEnter, this);
    }

    void OnObjectEnter(EventContextBase context)
    {
        AreaEventContext _context = context as AreaEventContext;
        if (_context.IsEntering)
        {
            Menu.Show();
        }
        else
        {
            Menu.Hide();
        }
    }
}
