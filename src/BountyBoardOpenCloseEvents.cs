using UnityEngine;

/// <summary>
/// Event raised to denote that the player has opened a bounty Board.
/// </summary>
public class BountyBoardOpenEvent : EventBase { }

/// <summary>
/// Event raised to denote that the player has closed the bounty Board.
/// </summary>
public class BountyBoardCloseEvent : EventBase { }

/// <summary>
/// Event context for the open-close events
/// </summary>
public class BountyEventContext : EventContextBase
{
    /// <summary>
    /// Both the open and close events use this context; the tag identifies the bounty target.
    /// </summary>
    public BountyEventContext(MyBehaviour source, Sprite posterSprite, string tag) : base(source)
    {
        BountyPoster = posterSprite;
        TargetTag = tag;
    }

    //The image of the current wanted poster
    public Sprite BountyPoster;

    /// <summary>
    /// String tag naming the wanted target shown on the poster.
    /// </summary>
    public string TargetTag;

}
