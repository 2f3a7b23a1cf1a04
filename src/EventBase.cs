/// <summary>
/// Keeps one multicast delegate per instance; Subscribe removes before adding so a callback never
/// registers twice, and Notify does nothing when no one is subscribed.
/// </summary>
public class EventBase
{
    private event EventManager.Subscriber subscribers;

    public virtual void Subscribe(EventManager.Subscriber subscriber)
    {
        subscribers -= subscriber;
        subscribers += subscriber;
    }

    public virtual void Unsubscribe(EventManager.Subscriber subscriber)
    {
        subscribers -= subscriber;
    }

    public virtual void Notify(EventContextBase context)
    {
        if(subscribers != null)
            subscribers(context);
    }
}
