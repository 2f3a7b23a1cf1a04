/*
 * Event context carrying tags and a Response flag starting false, built from a list, an array or a
 * single tag.
 */
using UnityEngine;
using System.Collections.Generic;

public class TagEventContext : EventContextBase
{
    public List<string> Tags;

    public bool Response;

    /// <summary>
    /// Stores the caller's list itself, not a copy; the array and single-tag forms build a new
    /// list.
    /// </summary>
    public TagEventContext(MyBehaviour source, List<string> tags) : base(source)
    {
        Tags = tags;
        Response = false;
    }

    public TagEventContext(MyBehaviour source, string[] tags) : base(source)
    {
        Tags = new List<string>();
        Tags.AddRange(tags);

        Response = false;
    }

    public TagEventContext(MyBehaviour source, string tag) : base(source)
    {
        Tags = new List<string>();
        Tags.Add(tag);
        Response = false;
    }
}
