using UnityEngine;

/// <summary>
/// Names a Spine slot and the attachment to put in it (null to clear); Target, when set, is the player hub meant.
/// </summary>
public class SpineAttachmentEventContext : EventContextBase
{
    public SpineAttachmentEventContext(MyBehaviour source, string slotName, string attachmentName = null, PlayerSystemHub target = null) : base(source)
    {
        SlotName = slotName;
        AttachmentName = attachmentName;
        Target = target;
    }

    public string SlotName;
    public string AttachmentName;
    public PlayerSystemHub Target;
}
