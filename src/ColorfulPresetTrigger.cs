/*
 * Each time the area event fires, builds one ColorfulSettingChangeEvent and sends it. Only the
 * setting groups whose Trigger flag is set are copied into the context; the rest keep the
 * context's own defaults.
 */
using UnityEngine;

public class ColorfulPresetTrigger : SystemHubBase
{
    public bool TriggerContrastVignette = false;
    public ColorfulSettingChangeEventContext.ContrastVignetteSetting ContrastVignette;

    public bool TriggerBrightnessContrastGamma = false;
    public ColorfulSettingChangeEventContext.BrightnessContrastGammaSetting BrightnesContrastGamma;

    public bool TriggerHueSaturationValue = false;
    public ColorfulSettingChangeEventContext.HueSaturationValueSetting HueSaturationValue;

    public bool TriggerVibrance = false;
    public ColorfulSettingChangeEventContext.VibranceSetting Vibrance;

    public bool TriggerFastVignette = false;
    public ColorfulSettingChangeEventContext.FastVignetteSetting FastVignette;

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        this.SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnAreaEnter, this);
    }

    /// <summary>
    /// The context is never checked for IsEntering, so the change is sent on exits as well as
    /// entries.
    /// </summary>
    private void OnAreaEnter(EventContextBase context)
    {

        var eventContext = new ColorfulSettingChangeEventContext(this);

        // For example, with only TriggerVibrance set, the event carries Vibrance and no other
        // group.
        if (TriggerContrastVignette)
            eventContext.ContrastVignette = ContrastVignette;
        if (TriggerBrightnessContrastGamma)
            eventContext.BrightnessContrastGamma = BrightnesContrastGamma;
        if (TriggerHueSaturationValue)
            eventContext.HueSaturationValue = HueSaturationValue;
        if (TriggerVibrance)
            eventContext.Vibrance = Vibrance;
        if (TriggerFastVignette)
            eventContext.FastVignette = FastVignette;

        this.Notify<ColorfulSettingChangeEvent>(eventContext);
    }
}
