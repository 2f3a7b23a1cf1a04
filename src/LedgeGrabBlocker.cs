using UnityEngine;
/// <summary>
/// If player nears to this object, he can't grab the ledge
/// </summary>
public class LedgeGrabBlocker : MyBehaviour
{
    [Tooltip("Set to true means, ledge grab is allowed.")]
    public bool LeftLedgeGrab = true;
    [Tooltip("Set to true means, ledge grab is allowed.")]
    public bool RightLedgeGrab = true;
}
