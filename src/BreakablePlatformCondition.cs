using UnityEngine;

//Keeps data about the assigned platform NOT which on it can fall
public class BreakablePlatformCondition : MyBehaviour {
    /// <summary>
    /// Refers to the platform this component belongs to.
    /// </summary>
    public BattleBreakablePlatformSystemHub BreakablePlatform;
}
