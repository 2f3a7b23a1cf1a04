using UnityEngine;

/// <summary>
/// Carries a Steam achievement id.
/// </summary>
public class SteamAchievementEventContext : EventContextBase
{
    public SteamAchievementEventContext(MyBehaviour source, string achievementID) : base(source)
    {
        AchievementID = achievementID;
    }

    public string AchievementID;
}
