/*
 * Static helpers for scene queries and small numeric conversions. Three finders scan every loaded
 * assembly for Component types assignable to a requested type, usually an interface, and then ask
 * Unity for instances of each; GetSerializationObjects also keys its results by SerializationTag.
 * The remaining helpers are independent: a transform path string, integer division by repeated
 * subtraction, a layer filter, a per-axis reciprocal and an angle from a direction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Reflection;
using GALDEVIO.Localization;

public static class Utilities
{
    /// <summary>
    /// Walks from the transform up to the root, prepending each name, so the result reads root
    /// first and ends with a separator: B under A gives "A -&gt; B -&gt; ". A null argument yields
    /// an empty string.
    /// </summary>
    public static string GetPathOfObject(Transform go)
    {
        var str = string.Empty;
        for (var t = go; t != null; t = t.parent)
            str = t.name + " -> " + str;

        return str;
    }

    /// <summary>
    /// The interface itself cannot be searched for in a scene, so each Component-derived type
    /// assignable to T is queried separately. FindObjectsOfTypeAll also returns inactive objects
    /// and assets outside any scene. A subclass instance is returned once per matching type in its
    /// hierarchy, e.g. twice when a class and its subclass both implement T.
    /// </summary>
    public static List<T> FindObjectsOfIType<T>() where T : class
    {
        List<T> toReturn = new List<T>();

        var interfaceType = typeof(T);

        List<Type> matchingTypes = new List<Type>();

        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            var types = assembly.GetTypes();
            foreach (var type in types)
            {
                if (interfaceType.IsAssignableFrom(type))
                {
                    if (type.IsSubclassOf(typeof(Component)) && !type.IsInterface)
                    {
                        matchingTypes.Add(type);
                    }
                }
            }
        }

        for (int i = 0; i < matchingTypes.Count; i++)
        {
            var array = Resources.FindObjectsOfTypeAll(matchingTypes[i]);

            for (int j = 0; j < array.Length; j++)
            {
                toReturn.Add(array[j] as T);
            }
        }

        return toReturn;
    }

    /// <summary>
    /// Same type discovery for a Type known only at run time, but Object.FindObjectsOfType returns
    /// only active objects in loaded scenes, not inactive ones or assets.
    /// </summary>
    public static List<UnityEngine.Object> FindObjectsOfIType(Type targetType)
    {
        List<UnityEngine.Object> toReturn = new List<UnityEngine.Object>();

        var interfaceType = targetType;

        List<Type> matchingTypes = new List<Type>();

        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            var types = assembly.GetTypes();
            foreach (var type in types)
            {
                if (interfaceType.IsAssignableFrom(type))
                {
                    if (type.IsSubclassOf(typeof(Component)) && !type.IsInterface)
                    {
                        matchingTypes.Add(type);
                    }
                }
            }
        }

        for (int i = 0; i < matchingTypes.Count; i++)
        {
            var array = UnityEngine.Object.FindObjectsOfType(matchingTypes[i]);

            for (int j = 0; j < array.Length; j++)
            {
                toReturn.Add(array[j]);
            }
        }

        return toReturn;
    }

    /// <summary>
    /// Builds a tag-to-object map of scene objects implementing T, skipping objects with no scene,
    /// a failed cast, an empty tag or an already used tag.
    /// </summary>
    public static Dictionary<string, T> GetSerializationObjects<T>() where T : class, ISerializeLevelObject
    {
        Dictionary<string, T> toReturn = new Dictionary<string, T>();

        var interfaceType = typeof(T);

        List<Type> matchingTypes = new List<Type>();

        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            var types = assembly.GetTypes();
            foreach (var type in types)
            {
                if (interfaceType.IsAssignableFrom(type))
                {
                    if (type.IsSubclassOf(typeof(Component)) && !type.IsInterface)
                    {
                        matchingTypes.Add(type);
                    }
                }
            }
        }

        for (int i = 0; i < matchingTypes.Count; i++)
        {
            var array = Resources.FindObjectsOfTypeAll(matchingTypes[i]);

            for (int j = 0; j < array.Length; j++)
            {
                // Assets and other objects outside a loaded scene have an empty scene name and are
                // dropped. Matching types must derive from MyBehaviour for this cast.
                if (string.IsNullOrEmpty((array[j] as MyBehaviour).gameObject.scene.name))
                    continue;

                var tmp = array[j] as T;

                if (tmp == null)
                {
                    Debug.Log("Object " + array[j].ToString() + " is not of type " + interfaceType.ToString());
                    continue;
                }

                if (string.IsNullOrEmpty(tmp.SerializationTag))
                {
                    Debug.Log("Objects " + tmp.ToString() + " serialization tag is null or empty.");
                    continue;
                }

                // Reference equality recognises the same object found again through a base and a
                // derived type; a different object with a used tag is skipped, so the first one
                // found keeps it.
                if (toReturn.ContainsKey(tmp.SerializationTag))
                {
                    if (tmp == toReturn[tmp.SerializationTag])
                        Debug.Log("Object is listed twice because of inheritence.");
                    else
                        Debug.Log("Object with tag " + tmp.SerializationTag + " was already added to the list. Two objects with same tag apparently exist in scene.");

                    continue;
                }

                toReturn.Add(tmp.SerializationTag, tmp);
            }
        }

        return toReturn;
    }
    
    /// <summary>
    /// Per-component reciprocal: (2, 4, 0.5) becomes (0.5, 0.25, 2).
    /// </summary>
    public static Vector3 InvertValue (this Vector3 snd)
    {
        return new Vector3 (1f / snd.x, 1f / snd.y, 1f / snd.z);
    }

    /// <summary>
    /// Counts how many whole times |snd| fits into |fst| and applies the sign of the product,
    /// truncating toward zero: Div(7.5, -2) subtracts three times (5.5, 3.5, 1.5) and returns -3.
    /// </summary>
    public static int Div(float fst, float snd)
    {
        float fOp1 = Mathf.Abs(fst);
        float fOp2 = Mathf.Abs(snd);
        int result = 0;

        while (fOp1 >= fOp2)
        {
            fOp1 = fOp1 - fOp2;
            result++;
        }

        return fst * snd > 0 ? result : -result;
    }

    /// <summary>
    /// Includes inactive children and parent itself. layer is compared with GameObject.layer, so it
    /// is a layer index, not a mask.
    /// </summary>
    public static List<T> GetObjectOfTypeOnLayerInChildren<T>(Transform parent, int layer) where T : Component
    {
        var components = new List<T>();
        parent.GetComponentsInChildren(true, components);

        for (int i = 0; i < components.Count; i++)
        {
            if (layer != components[i].gameObject.layer)
            {
                components.RemoveAt(i);
                // Stepping back keeps the element that shifted into slot i from being skipped.
                i--;
            }
        }

        return components;
    }

    /// <summary>
    /// Vector2.Angle is unsigned (0 to 180), so directions below the x axis are mirrored into 180
    /// to 360: (0, -1) gives 270. With y exactly 0 the else branch runs, so (1, 0) gives 360.
    /// </summary>
    public static float GetRotationFromDirectionVec(Vector2 dir)
    {
        var angle = Vector2.Angle(dir, Vector2.right);

        if (dir.y > 0)
            return angle;
        else
            return 360f - angle;
    }

}
