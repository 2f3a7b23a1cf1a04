/*
 * Base class for GUI screens driven by GUIControl. By default, enable and resume activate the
 * GameObject, disable deactivates it, OnInterupt returns false, and the input subscription hooks
 * are empty, ready for subclasses to override.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScreenBase : MyBehaviour
{
    [HideInInspector]
    public GUIControl GUIManager;

    [HideInInspector]
    public EventSystem UIEventSystem;

    protected bool SubscribedForInputEvents;

    public bool HideComponentsWhileActive = true;

    public bool NeedsInit = false;

    public virtual void OnScreenEnable()
    {
        gameObject.SetActive(true);
    }

    /// <summary>
    /// The default is false, and DialogueScreen overrides it to return true.
    /// </summary>
    public virtual bool OnInterupt()
    {
        return false;
    }

    public virtual void OnResume()
    {
        gameObject.SetActive(true);
    }

    public virtual void SubscribeForInputEvents()
    {
        
    }

    public virtual void UnsubscribeFromInputEvents()
    {
        
    }
    public virtual void OnScreenDisable()
    {
        gameObject.SetActive(false);
    }
}
