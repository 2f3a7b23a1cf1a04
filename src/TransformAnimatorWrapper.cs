using UnityEngine;

/// <summary>
/// Use this component when one or many components in an object need to be animated but also need the option to be runtime modified.
///     There is no way to edit the Animator curves from code.
///     This component will wrap the original position and override it optionally.
/// </summary>
public class TransformAnimatorWrapper : MonoBehaviour
{

    public bool XCoordToggle;
    public bool YCoordToggle;
    public bool ZCoordToggle;

    [ReadOnly]
    public Vector3 Original;

    public float XCoord;
    public float YCoord;
    public float ZCoord;

    public void Start()
    {
        // Records the start position for reference only; LateUpdate does not read it.
        Original = transform.position;
        Animator anim = GetComponent<Animator>();
        if (anim != null)
        {
            anim.enabled = true;
        }
    }

    /// <summary>
    /// Runs after the Animator writes the transform, so each enabled axis overrides the animated
    /// value every frame.
    /// </summary>
    public void LateUpdate()
    {
        Vector3 pos = transform.position;
        if (XCoordToggle)
        {
            pos.x = XCoord;
        }

        if (YCoordToggle)
        {
            pos.y = YCoord;
        }

        if (ZCoordToggle)
        {
            pos.z = ZCoord;
        }

        transform.position = pos;
    }
}
