using UnityEngine;

/// <summary>
/// Event context used to change the profileUI image.
/// Carries images for the UI
/// </summary>
public class DeadOrAliveActivationEventContext : EventContextBase
{
    public DeadOrAliveActivationEventContext(MyBehaviour source,
        Sprite dead,Sprite alive,Sprite back) : base(source)
    {
        // Dead, alive and background sprites are passed together so the profile image updates in
        // one step.
        DeadSprite = dead;

        AliveSprite = alive;

        BackgroundSprite = back;
    }

    public Sprite DeadSprite;
    public Sprite AliveSprite;
    public Sprite BackgroundSprite;
}
