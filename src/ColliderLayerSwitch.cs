using System.Collections.Generic;
using UnityEngine;
using Prime31;

public class ColliderLayerSwitch : MyBehaviour
{
    /// <summary>
    /// Cached from the first player that enters; with fall-through off it stays null and Stay does
    /// nothing.
    /// </summary>
    private PlayerControllerMovement PlayerController;
    private CharacterController2D ControllerMotor;
    private bool DisableOneWayPlatform;

    /// <summary>
    /// List of affected colliders.
    /// </summary>
    [Tooltip("List of affected colliders.")]
    public Collider2D[] CollidersToSwitchLayer;

    /// <summary>
    /// Turns On/Off the layer switching. Off only when secondary effects are desired (One-wayplatform effect on box colliders)
    /// </summary>
    [Tooltip("Turns On/Off the layer switching. Off only when secondary effects are desired (One-wayplatform effect on box colliders)")]
    public bool SwitchLayers = true;

    /// <summary>
    /// Used when one-wayplatform is a Box collider. Forces to fall through all the way.
    /// </summary>
    [Tooltip("Used when one-wayplatform is a Box collider. Forces to fall through all the way.")]
    public bool HoldOneWayPlatformFallThrough = true;

    /// <summary>
    /// Name of Layer in which colliders reside when not in trigger.
    /// </summary>
    [Tooltip("Name of Layer in which colliders reside when not in trigger.")]
    public string defaultLayer = "Ground";

    /// <summary>
    /// Name of Layer to which colliders should change upon entering trigger.
    /// </summary>
    [Tooltip("Name of Layer to which colliders should change upon entering trigger.")]
    public string triggerLayer = "One-Way Platforms";

    public void OnTriggerExit2D(Collider2D other)
    {
        if (other.tag != "Player") return;

        if (SwitchLayers)
        {
            // Go through all colliders and change the layer back to default
            for (int i = 0; i < CollidersToSwitchLayer.Length; i++)
            {
                // NameToLayer returns -1 for an unknown name, and assigning that layer throws.
                CollidersToSwitchLayer[i].gameObject.layer = LayerMask.NameToLayer(defaultLayer);
            }
        }
        if (HoldOneWayPlatformFallThrough)
        {
            DisableOneWayPlatform = false;
        }
    }

    public void OnTriggerStay2D(Collider2D other)
    {
        // Just a sanity check, could be somewhere at the start of the game?
        if (other.tag != "Player" || PlayerController == null) return;

        if (HoldOneWayPlatformFallThrough)
        {
            if (!DisableOneWayPlatform)
            {
                // Latches once the player asks to drop through, so the fall continues even after
                // the input ends.
                DisableOneWayPlatform = PlayerController.IgnoreOneWayPlatform > 0;
            }
            else
            {
                // Only takes effect from the step after the latch, and must be renewed each step
                // because the motor clears it per frame.
                ControllerMotor.ignoreOneWayPlatformsThisFrame = DisableOneWayPlatform;
            }
        }
    }

    public void OnTriggerEnter2D(Collider2D other)
    {
        if (other.tag != "Player") return;

        if (SwitchLayers)
        {
            // Go through all colliders and change their layer to the one defined in this component's trigger layer variable
            for (int i = 0; i < CollidersToSwitchLayer.Length; i++)
            {
                CollidersToSwitchLayer[i].gameObject.layer = LayerMask.NameToLayer(triggerLayer);
            }
        }
        if(PlayerController == null && HoldOneWayPlatformFallThrough)
        {
            // Assumes the tagged player carries PlayerControllerMovement; otherwise the next line
            // throws.
            PlayerController = other.gameObject.GetComponent<PlayerControllerMovement>();
            ControllerMotor = PlayerController.Controller;
        }
    }

}
