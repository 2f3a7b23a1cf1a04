using UnityEngine;

/// <summary>
/// Names the weapon whose attachment is switched (normal, blurred or holstered).
/// </summary>
public class WeaponAttachmentEventContext : EventContextBase
{
    public WeaponAttachmentEventContext(MyBehaviour source, WeaponDirectiveEventContext.WeaponTypes type) : base(source)
    {
        Type = type;
    }

    public WeaponDirectiveEventContext.WeaponTypes Type;
}
