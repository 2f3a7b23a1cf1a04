/*
 * Event context carrying a camera preset change: the preset GameObject, whether to return to the
 * previous preset and whether to disable all others; every argument after the source defaults to
 * false or null.
 */
using UnityEngine;

public class CameraColorfulPresetChangesContext : EventContextBase
{
    public CameraColorfulPresetChangesContext(MyBehaviour eventSource, bool returnToPrevious = false, GameObject newColorfulPreset = null, bool disableAllOther = false) : base(eventSource)
    {
        ReturnToPrevious = returnToPrevious;
        ColorfulPreset = newColorfulPreset;
        DisableAllOther = disableAllOther;
    }
    public bool ReturnToPrevious { get; set; }
    public GameObject ColorfulPreset { get; set; }
    public bool DisableAllOther { get; set; }
}
