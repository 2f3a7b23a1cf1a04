/*
 * Declares an empty event type and the context sent with it: two flags, ResetDefault and
 * DefaultSkill, and five groups of values for Colorful image effects, covering contrast vignette,
 * brightness/contrast/gamma, hue/saturation/value, vibrance and fast vignette. The groups are
 * nested serializable classes held by reference, so a context can carry any subset of them.
 */
using UnityEngine;
using Colorful;

public class ColorfulSettingChangeEvent : EventBase
{
}

public class ColorfulSettingChangeEventContext : EventContextBase
{
    public bool ResetDefault;
    public bool DefaultSkill;

    /// <summary>
    /// Values in these groups have no ranges or clamping here; they are stored exactly as assigned.
    /// </summary>
    [System.Serializable]
    public class ContrastVignetteSetting
    {
        public Vector2 Center;
        public float Sharpness;
        public float Darkness;
        public float Contrast;
        public float RedChannel;
        public float GreenChannel;
        public float BlueChannel;
        public float EdgeBleeding;
    }
    
    [System.Serializable]
    public class BrightnessContrastGammaSetting
    {
        public float Brightness;
        public float Contrast;
        public float RedChannel;
        public float GreenChannel;
        public float BlueChannel;
        public float Gamma;
    }

    [System.Serializable]
    public class HueSaturationValueSetting
    {
        public float Hue;
        public float Saturation;
        public float Value;
    }

    [System.Serializable]
    public class VibranceSetting
    {
        public float Vibrance;
        public float RedChannel;
        public float GreenChannel;
        public float BlueChannel;
    }

    [System.Serializable]
    public class FastVignetteSetting
    {
        public Colorful.FastVignette.ColorMode Mode;
        public Vector2 Center;
        public float Sharpness;
        public float Darkness;
    }

    public ColorfulSettingChangeEventContext.ContrastVignetteSetting ContrastVignette;

    public ColorfulSettingChangeEventContext.BrightnessContrastGammaSetting BrightnessContrastGamma;

    public ColorfulSettingChangeEventContext.HueSaturationValueSetting HueSaturationValue;

    public ColorfulSettingChangeEventContext.VibranceSetting Vibrance;

    public ColorfulSettingChangeEventContext.FastVignetteSetting FastVignette;

    /// <summary>
    /// Leaves all five groups null and both flags false, so each group must be assigned before
    /// anyone reads its fields.
    /// </summary>
    public ColorfulSettingChangeEventContext(MyBehaviour source) : base(source)
    {
    }

    /// <summary>
    /// Note the argument order: skill comes before reset. The setting groups stay null.
    /// </summary>
    public ColorfulSettingChangeEventContext(MyBehaviour source,bool skill,bool reset) : base(source)
    {
        ResetDefault = reset;
        DefaultSkill = skill;
    }
}
