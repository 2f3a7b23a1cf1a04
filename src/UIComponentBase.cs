/*
 * Base for UI panels. OnComponentEnable marks the panel enabled and subscribes its events,
 * OnComponentDisable hides it and unsubscribes, and Show activates the GameObject only while the
 * panel is marked enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIComponentBase : MyBehaviour
{
    public bool Reactive = true;
    public bool EnabledOnAwake = false;

    [HideInInspector]
    public bool ComponentEnabled = false;

    [HideInInspector]
    public EventSystem UIEventSystem;
    
    /// <summary>
    /// These are empty overrides, so derived classes that call base.Start or base.OnDestroy get no
    /// extra behaviour here.
    /// </summary>
    public override void Start()
    {
    }

    public override void OnDestroy()
    {
    }

    public virtual void Show()
    {
        if (ComponentEnabled)
        {
            gameObject.SetActive(true);
        }
    }

    public virtual void Hide()
    {
        gameObject.SetActive(false);
    }

    public virtual void OnComponentEnable()
    {
        ComponentEnabled = true;
        SubscribeForEvents();
    }

    public virtual void OnComponentDisable()
    {
        Hide();
        UnsubscribeFromEvents();
        ComponentEnabled = false;
    }
}
