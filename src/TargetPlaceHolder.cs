/*
 * Hides a placeholder sprite when an object with a given tag raises an area event from the area
 * with a given name.
 */
using UnityEngine;

public class TargetPlaceHolder : MyBehaviour
{
    //Parameters
    public SpriteRenderer PlaceholderImage;

    public string ObjectTag;
    public string AreaTag;

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<ObjectEntersOrExitsAreaEvent>(OnObjectEnter);
    }

    /// <summary>
    /// Both comparisons ignore case, and the enter or exit flag is not checked, so leaving the area
    /// also hides the image; nothing here shows it again.
    /// </summary>
    private void OnObjectEnter(EventContextBase context)
    {
        AreaEventContext areaContext = context as AreaEventContext;
        AreaEnterExitTrigger areaSource = areaContext.Source as AreaEnterExitTrigger;
        if (string.Compare(areaContext.ObjectSystemHub.tag, ObjectTag, true) == 0 && string.Compare(areaSource.AreaName, AreaTag, true) == 0)
        {
            PlaceholderImage.gameObject.SetActive(false);
        }
    }
}
