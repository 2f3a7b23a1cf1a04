/*
 * Bundles one health change. It carries current and maximum health, the signed change, the
 * source's position and direction, the DamageType behind it and a SmallDeath flag. Three
 * constructors fill different subsets, and any property a constructor skips keeps its type's
 * default.
 */
using static Ammo;
using UnityEngine;

public class HealthChangesContext : EventContextBase {
    /// <summary>
    /// Full form; omitting the last two arguments gives SourceOfChange DamageType.None and
    /// SmallDeath false.
    /// </summary>
    public HealthChangesContext(MyBehaviour eventSource, int currentHealth, int maxHealth, int change, Vector3 positionOfHealthChangeSource, Vector3 directionToHealthChangeSource, DamageType sourceOfChange = DamageType.None, bool smallDeath = false) : base(eventSource) {
        CurrentHealth = currentHealth;
        MaxHealth = maxHealth;
        HealthChange = change;
        PositionOfHealthChangeSource = positionOfHealthChangeSource;
        DirectionOfHealthChangeSource = directionToHealthChangeSource;
        SourceOfChange = sourceOfChange;
        SmallDeath = smallDeath;
    }

    /// <summary>
    /// Position-and-type form: the health numbers stay 0, the direction stays Vector3.zero and
    /// SmallDeath stays false.
    /// </summary>
    public HealthChangesContext(MyBehaviour source, Vector3 positionOfHealthChangeSource, DamageType type) : base(source) {
        PositionOfHealthChangeSource = positionOfHealthChangeSource;
        SourceOfChange = type;
    }

    /// <summary>
    /// Sets only CurrentHealth. For example, (src, 50) gives CurrentHealth 50, with MaxHealth and
    /// HealthChange 0 and SourceOfChange at the enum default.
    /// </summary>
    public HealthChangesContext(MyBehaviour source, int healthAmount) : base(source) {
        CurrentHealth = healthAmount;
    }

    #region Getters/Setters
    public int CurrentHealth { get; set; }
    public int MaxHealth { get; set; }
    public int HealthChange { get; set; }
    public Vector3 PositionOfHealthChangeSource { get; set; }
    public Vector3 DirectionOfHealthChangeSource { get; set; }
    public DamageType SourceOfChange { get; set; }
    public bool SmallDeath { get; set; }
    #endregion
}
