/*
 * Carries current and maximum health, the signed change, which PlayerActor.HUDType to use and a
 * SmallDeath flag. HudType is a plain field, while the rest are properties.
 */
using static Ammo;

public class PlayerHealthChangesContext : EventContextBase {
    /// <summary>
    /// Omitting the last two arguments gives HudType Jack and SmallDeath false.
    /// </summary>
    public PlayerHealthChangesContext(MyBehaviour eventSource, int currentHealth, int maxHealth, int change, PlayerActor.HUDType hud = PlayerActor.HUDType.Jack, bool smallDeath = false) : base(eventSource) {
        CurrentHealth = currentHealth;
        MaxHealth = maxHealth;
        HealthChange = change;
        HudType = hud;
        SmallDeath = smallDeath;
    }

    #region Getters/Setters
    public int CurrentHealth { get; set; }
    public int MaxHealth { get; set; }
    public int HealthChange { get; set; }
    public PlayerActor.HUDType HudType;
    public bool SmallDeath { get; set; }
    #endregion
}
