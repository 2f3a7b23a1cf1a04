using UnityEngine;

/// <summary>
/// Names a point attachment for the guntips slot; the attachment controller fills in Attachment.
/// </summary>
public class PointAttachmentEventContext : EventContextBase
{
    public PointAttachmentEventContext(MyBehaviour source, string pointAttachmentName) : base(source)
    {
        PointAttchementName = pointAttachmentName;
    }

    public string PointAttchementName;
    public Spine.PointAttachment Attachment;
}
