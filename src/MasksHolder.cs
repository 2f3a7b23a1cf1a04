/*
 * Holds the inspector-configured layer masks and exposes them through a static Instance that is
 * assigned in Start. Two derived properties combine masks with bitwise operations. The getter
 * methods choose between the normal mask set and the battle arena mask set from a flag.
 * BelongsToLayerMask tests one object's layer against any mask.
 */
using UnityEngine;

public class MasksHolder : MonoBehaviour
{
    private static MasksHolder              singleton;
    public  static MasksHolder              Instance    {get{return singleton;} set{ singleton = value;}}


    public              GameObject  DynamicObjectsParent;

    [Header("General Masks")]
    public  LayerMask   ShadowMask;
    [Tooltip("All the layers that PlayerController has set in ground and platform masks.")]
    public  LayerMask   PlatformMask;
    public  LayerMask   OneWayPlatformMask;
    public  LayerMask   CharactersMask;
    public  LayerMask   VisionBlockingMask;
    public  LayerMask   TargetingLineMask;
    public  LayerMask   InteractiblesMask;

    /// <summary>
    /// Clears the one-way bits from the platform mask. For example, a platform mask of 0b0110 and a
    /// one-way mask of 0b0100 give 0b0010.
    /// </summary>
    public LayerMask    PlatformWithoutOneWay { get{return ~OneWayPlatformMask & PlatformMask;}}
    /// <summary>
    /// The "Obstacles" layer is looked up by name on every read of this property.
    /// </summary>
    public LayerMask    PlatformWithoutObstacles { get{return ~LayerMask.GetMask("Obstacles") & PlatformMask;}}


    [Header("Battle Arena Masks")]
    public  LayerMask   HitBoxes;
    public  LayerMask   ArenaVisionBlockingMask;
    public  LayerMask   ArenaTargetingLineMask;
    public  LayerMask   PenetrationMask;

    void Start()
    {
        // Instance stays null until this Start runs, so any code that reads it earlier gets null.
        singleton = this;
    }

    public bool             BelongsToLayerMask(GameObject obj, LayerMask mask)
    {
        // Turns the layer index into its single bit. For example, layer 5 becomes 1 << 5 = 32, and
        // the AND with the mask is nonzero only if bit 5 is set.
        int objLayerMask = 1 << obj.layer;

        return (mask.value & objLayerMask) != 0;
    }

    /// <summary>
    /// The arena hitbox flag wins over includeOneWay. When it is true, the one-way choice is
    /// ignored.
    /// </summary>
    public LayerMask        GetPlatformMask(bool includeOneWay, bool useArenHitBoxes = false)
    {

        if (useArenHitBoxes)
        {
            return HitBoxes;
        }

        if (includeOneWay)
        {
            return PlatformMask;
        }
        return PlatformWithoutOneWay;
    }

    public LayerMask        GetVisionBlockingMask(bool arena)
    {

        if (arena)
            return ArenaVisionBlockingMask;


        return VisionBlockingMask;
    }

    public LayerMask        GetTargetingLineMask(bool arena)
    {
        if (arena)
            return ArenaTargetingLineMask;


        return TargetingLineMask;
    }

  
}
