using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using GALDEVIO;

/// <summary>
/// Event raised to collect the allowed actions for the player at the current execution time of the game
/// </summary>
public class AllowedActionsRequestEvent : EventBase
{
}

/// <summary>
/// EventContext that implements the expected return payload for the AllowedActionsRequestEvent event
/// </summary>
public class AllowedActionsRequestEventContext : EventContextBase
{
    public AllowedActionsRequestEventContext(MyBehaviour source) : base(source) { }
    /// <summary>
    /// Stored as a bare int; the bit meaning is set by whoever fills it.
    /// </summary>
    public int ActionMask;

    /// <summary>
    /// Weapon reference to be shown in the RadialMenu
    /// </summary>
    public WeaponBase PrimaryWeapon;

    /// <summary>
    /// An array of Skills for the Radial menu to present. These Skills entail the combination
    /// of <see cref="PlayerProfileScript.AbilityType"/> with <see cref="ActiveSkill.SkillCategory"/>
    /// must be of type <see cref="ActiveSkill.SkillCategory.Special"/>
    /// </summary>
    public SkillBase[] Skills;

    public BattleArenaInteractableObject InteractObject;

    public Sprite MeleeAttackSprite;

    /// <summary>
    /// Sprites to be applied on the reload action.
    /// </summary>
    public Sprite ReloadEnabledSprite;
    /// <summary>
    /// Sprites to be applied on the reload action.
    /// </summary>
    public Sprite ReloadDisabledSprite;






    /// <summary>
    /// Method that returns the available skills of the player.
    /// </summary>
    /// <returns>An array of the available skills.</returns>
    public SkillBase[] GetAvailableSkills()
    {
        List<SkillBase> availableSkills = new List<SkillBase>();

        // A null Skills array yields an empty result rather than an exception.
        if (Skills != null)
        {
            foreach (var skill in Skills)
            {
                // Unlearned skills and any PassiveSkill are dropped, since passive skills have no
                // action to pick.
                if (skill.Learned && !(skill is PassiveSkill))
                {
                    availableSkills.Add(skill);
                }
            }
        }

        // Sorted by action type descending, so the highest enum value comes first; skills with
        // equal types keep their array order, as OrderByDescending is a stable sort.
        return availableSkills.OrderByDescending(s => s.GetActionType).ToArray();
    }




}
