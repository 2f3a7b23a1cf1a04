/*
 * Spawns a floating interaction menu near this object, using the controller or keyboard prefab
 * depending on input state. Show creates at most one instance, parents it under the
 * DynamicObjectsParent object and can make it follow this object. Hide destroys the instance.
 * ToggleShowHide rebuilds the menu, but only when MenuEnabled is set and the player is in range.
 * Start must run before Show because it looks up the parent.
 */
using UnityEngine;

public class ContextMenu : MyBehaviour
{
    public Transform ContextMenuControllerPrefab;
    public Transform ContextMenuKeyboardPrefab;
    Transform ContextMenuInteractInstance;
    Transform DynamicObjectsParent;

    bool PlayerInRange;
    Transform CurrentContextMenuPrefab;

    public bool MenuEnabled = true;

    public Vector2 offset = new Vector2(0, 2.5f);

    [Tooltip("Is the menu object static or does it move together with this object? Useful for moving objects.")]
    public bool MenuIsStatic = true;

    public override void Start()
    {
        base.Start();
        // Needs a scene object with this tag. Otherwise FindGameObjectWithTag returns null and
        // reading .transform throws.
        DynamicObjectsParent = GameObject.FindGameObjectWithTag("DynamicObjectsParent").transform;
        CurrentContextMenuPrefab = ContextMenuKeyboardPrefab;
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        Subscribe<InputControllerConnectionChangesEvent>(OnInputControllerConnectionChange);
    }

    /// <summary>
    /// Changes only which prefab the next Show would pick. A menu that is already visible keeps its
    /// prefab until it is rebuilt.
    /// </summary>
    protected void OnInputControllerConnectionChange(EventContextBase context)
    {
        var contextCasted = (InputControllerConnectionChangesContext)context;

        if (contextCasted.IsControllerConnected)
        {
            CurrentContextMenuPrefab = ContextMenuControllerPrefab;
        }
        else
        {
            CurrentContextMenuPrefab = ContextMenuKeyboardPrefab;
        }
    }

    public void Show()
    {
        // Reads the input state again on every Show, so the prefab choice does not depend on
        // having received the connection event.
        if (InputManager.Instance.ControllerConnected)
        {
            CurrentContextMenuPrefab = ContextMenuControllerPrefab;
        }
        else
        {
            CurrentContextMenuPrefab = ContextMenuKeyboardPrefab;
        }

        // This guard keeps a single instance, so calling Show while the menu is visible does
        // nothing, even if the input type has changed.
        if (ContextMenuInteractInstance == null)
        {
            // The offset is in world units from this object's position. With the default (0, 2.5)
            // the menu appears 2.5 units above it, with no rotation.
            ContextMenuInteractInstance = Instantiate(CurrentContextMenuPrefab, transform.position + new Vector3(offset.x, offset.y, 0), Quaternion.Euler(new Vector3(0, 0, 0)));

            ContextMenuInteractInstance.parent = DynamicObjectsParent;

            // A moving menu relies on a TargetFollower on the prefab, which is given the same
            // offset. Without that component the menu stays where it spawned.
            if (MenuIsStatic == false)
            {
                var follower = ContextMenuInteractInstance.GetComponent<TargetFollower>();

                if (follower != null)
                {
                    follower.CurrentlyFollowing = true;
                    follower.Target = transform;
                    follower.Offset = offset;
                }
            }
        }
    }

    public void ShowIfPlayerInRange()
    {
        if (PlayerInRange)
        {
            Show();
        }
    }

    public void Hide()
    {
        if (ContextMenuInteractInstance != null)
        {
            Destroy(ContextMenuInteractInstance.gameObject);
            ContextMenuInteractInstance = null;
        }
    }

    /// <summary>
    /// Hiding first forces a fresh instance, so a menu built from an outdated prefab is replaced.
    /// If MenuEnabled is false, passing true leaves any current menu untouched.
    /// </summary>
    public void ToggleShowHide(bool show)
    {
        if (show)
        {
            if (MenuEnabled)
            {
                Hide();
                ShowIfPlayerInRange();
            }
        }
        else
        {
            Hide();
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        // The menu is parented elsewhere, so destroying this object would not remove it. It is
        // destroyed explicitly here.
        if (ContextMenuInteractInstance != null)
        {
            Destroy(ContextMenuInteractInstance.gameObject);
        }
    }
}
