/*
 * Extension helpers for Unity components and vectors. They cover reflection-based copying of a
 * component's own fields and properties, the per-axis sign of the direction between two points,
 * tag checks that also look at the nearest SystemRoot ancestor, and a faction query answered
 * through an event. The tag helpers build on one another: BelongsToPlayer and BelongsToEnemy call
 * HasTag, which calls HasRootTag.
 */
using UnityEngine;
using System.Reflection;

public static class MyExtensions
{

    /// <summary>
    /// Copies only members declared on the exact runtime type (DeclaredOnly), so inherited fields
    /// and properties are untouched. Both components must share that runtime type or null is
    /// returned. Writable properties are copied first, and a setter that throws is skipped
    /// silently; then every declared field, public or private, is copied.
    /// </summary>
    public static T GetCopyOf<T>(this Component destinationComponent, T sourceComponent) where T : Component
    {
        var type = destinationComponent.GetType();
        if (type != sourceComponent.GetType())
        {
            return null; // type mis-match
        }

        BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Default | BindingFlags.DeclaredOnly;
        var pinfos = type.GetProperties(flags);

        foreach (var pinfo in pinfos)
        {
            if (pinfo.CanWrite)
            {
                try
                {
                    pinfo.SetValue(destinationComponent, pinfo.GetValue(sourceComponent, null), null);
                }
                catch
                {
                }
            }
        }

        var finfos = type.GetFields(flags);

        foreach (var finfo in finfos)
        {
            finfo.SetValue(destinationComponent, finfo.GetValue(sourceComponent));
        }
        return destinationComponent as T;
    }

    public static T AddComponent<T>(this GameObject destinationGameObject, T sourceComponent) where T : Component
    {
        // The new component has type T while GetCopyOf compares runtime types, so the copy
        // succeeds only when sourceComponent's runtime type is exactly T.
        return destinationGameObject.AddComponent<T>().GetCopyOf(sourceComponent);
    }

    public static Vector2 DirectionTo(this Vector2 startPosition, Vector2 endPosition)
    {
        // Both points get z = 0, so the z sign is always -1 and is dropped on return.
        return ((Vector3)startPosition).DirectionTo((Vector3)endPosition);
    }
    
    /// <summary>
    /// Each axis is +1 when the end is greater and -1 otherwise, so equal coordinates give -1.
    /// Example: (0,0,0) to (3,-2,0) gives (1,-1,-1).
    /// </summary>
    public static Vector3 DirectionTo(this Vector3 startPosition, Vector3 endPosition)
    {
        Vector3 directionVector = new Vector3();
        if (startPosition.x < endPosition.x)
        {
            directionVector.x = 1f;
        }
        else
        {
            directionVector.x = -1f;
        }

        if (startPosition.y < endPosition.y)
        {
            directionVector.y = 1f;
        }
        else
        {
            directionVector.y = -1f;
        }

        if (startPosition.z < endPosition.z)
        {
            directionVector.z = 1f;
        }
        else
        {
            directionVector.z = -1f;
        }

        return directionVector;
    }

    public static bool HasRootTag(this Component component, string tag)
    {
        // Only the nearest SystemRoot on this object or its ancestors is checked.
        var rootComponent = component.GetComponentInParent<SystemRoot>();
        if(rootComponent != null && rootComponent.tag == tag)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public static bool HasTag(this Component component, string tag)
    {
        return component.tag == tag || component.HasRootTag(tag);
    }

    public static bool BelongsToPlayer(this Component component)
    {
        return component.HasTag("Player");
    }

    public static bool BelongsToEnemy(this Component component)
    {
        return component.HasTag("Enemy") || component.HasTag("BodyHead");
    }

    public static Actor.Factions GetBehavioursFaction(this MyBehaviour behaviour)
    {
        // The faction is read from this context after the notify call returns, so it holds
        // whatever the handlers wrote into it during that call.
        var actorData = new ActorFactionEventContext(behaviour);
        // A hub sends the query down to its children; other behaviours send it through their
        // parent hub.
        if (behaviour is SystemHubBase)
        {
            (behaviour as SystemHubBase).NotifyChildren<GetActorFactionEvent>(actorData, false);
        }
        else
        {
            behaviour.Notify<GetActorFactionEvent>(actorData, false);
        }
        return actorData.Faction;
    }

    public static string RootTag(this Component component)
    {
        // Falls back to the component's own tag when no SystemRoot is found.
        var rootComponent = component.GetComponentInParent<SystemRoot>();
        if (rootComponent != null)
        {
            return rootComponent.tag;
        }
        else
        {
            return component.tag;
        }
    }
    
}
