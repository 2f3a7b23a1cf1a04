using UnityEngine;

/// <summary>
/// Request for every unlockable skill and weapon; UnlockableManager fills it in.
/// </summary>
public class RequestUnlockablesEventContext : EventContextBase
{
    public RequestUnlockablesEventContext(MyBehaviour source) : base(source)
    {
    }

    public SkillBase[] AllSkills;
    public WeaponBase[] AllWeapons;
}
