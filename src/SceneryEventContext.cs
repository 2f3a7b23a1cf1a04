using UnityEngine;

/// <summary>
/// Carries the scenery tag to activate and, when sceneries are to be built, the level's info.
/// </summary>
public class SceneryEventContext : EventContextBase
{
    public SceneryEventContext(MyBehaviour source, string activeSceneryTag) : base(source)
    {
        ActiveSceneryTag = activeSceneryTag;
    }

    public SceneryEventContext(MyBehaviour source, LevelInfo levelInfo, string activeSceneryTag) : base(source)
    {
        LevelInfo = levelInfo;
        ActiveSceneryTag = activeSceneryTag;
    }

    public LevelInfo LevelInfo;
    public string ActiveSceneryTag;
}
