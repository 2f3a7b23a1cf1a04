/*
 * Holds per-level stat modifiers that are looked up by string id. GetValF and GetValI scan
 * StatModifiers in order. Each returns the float or int value of the first entry whose Id matches
 * and whose TargetLevel equals the current level, or 0 when none does.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "PassiveSkill", menuName = "Skills/Passive Skill")]
public class PassiveSkill : SkillBase
{
    [System.Serializable]
    public class Modifier
    {
        public string Id;
        public SkillLevel TargetLevel;
        /// <summary>
        /// One entry carries both values, and the getter that is called decides which one is read.
        /// </summary>
        public float FloatVal;
        public int IntVal;
    }
    public List<Modifier> StatModifiers = new List<Modifier>();

    public float GetValF(string id)
    {
        for (int i = 0; i < StatModifiers.Count; i++)
        {
            if (StatModifiers[i].Id == id && StatModifiers[i].TargetLevel==CurrentLevel)
            {
                return StatModifiers[i].FloatVal;
            }
        }
        return 0f;
    }
    public int GetValI(string id)
    {
        for (int i = 0; i < StatModifiers.Count; i++)
        {
            if (StatModifiers[i].Id == id && StatModifiers[i].TargetLevel == CurrentLevel)
            {
                return StatModifiers[i].IntVal;
            }
        }
        return 0;
    }
}
