using UnityEngine;

public class HealEventContext : EventContextBase
{
    /// <summary>
    /// If this variable is true, then the target to be healed is the player, else its the enemies.
    /// </summary>
    public bool TargetPlayer;
    public int HealAmount;

    /// <summary>
    /// Targets the player unless player is passed as false.
    /// </summary>
    public HealEventContext(MyBehaviour source, int amount, bool player = true) : base(source)
    {
        TargetPlayer = player;

        HealAmount = amount;
    }
}
