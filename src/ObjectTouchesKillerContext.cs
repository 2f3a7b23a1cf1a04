/*
 * Names the SystemHub involved, with a SmallDeath flag and a CheckpointRespawn flag that defaults
 * to false. The constructor does not set HealthChange or DmgType, so they start at 0 and the
 * DamageType default.
 */
using static Ammo;
using UnityEngine;

public class ObjectTouchesKillerContext : EventContextBase {
    public ObjectTouchesKillerContext(MyBehaviour eventSource, SystemHub objectSystemHub, bool smallDeath, bool checkpointRespawn = false) : base(eventSource) {
        ObjectSystemHub = objectSystemHub;
        CheckpointRespawn = checkpointRespawn;
        SmallDeath = smallDeath;
    }

    #region Getters/Setters
    public SystemHub ObjectSystemHub { get; set; }
    #endregion

    public bool CheckpointRespawn;
    public bool SmallDeath;
    public int HealthChange;
    public DamageType DmgType;
}
