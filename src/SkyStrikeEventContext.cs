/*
 * Event context carrying falling-knife info; the constructor leaves Knife null.
 */
using UnityEngine;

public class SkyStrikeEventContext : EventContextBase
{
    public ThrowableKnife Knife;

    public BattleSystemHub.FallingKnifeInfo Info;

    public SkyStrikeEventContext(MyBehaviour source, BattleSystemHub.FallingKnifeInfo info) : base(source)
    {
        Info = info;
    }
}
