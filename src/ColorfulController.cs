/*
 * Drives five Colorful image-effect components from ColorfulSettingChangeEvents. Start builds the
 * default skill presets, looks up any effect not assigned in the inspector and disables all five.
 * Each event describes the whole set: an effect with a non-null setting is enabled and set, and a
 * null one is disabled. A DefaultSkill flag first swaps in the skill presets for three of the
 * effects. A ResetDefault flag applies the stored defaults instead.
 */
using UnityEngine;
using Colorful;

public class ColorfulController : MyBehaviour
{
	public ContrastVignette ContrastVignetteScript;
	public BrightnessContrastGamma BrightnessContrastGammaScript;
	public HueSaturationValue HueSaturationValueScript;
	public Vibrance VibranceScript;
	public FastVignette FastVignetteScript;

	//default skill effect
	public ColorfulSettingChangeEventContext.ContrastVignetteSetting DefaultSkillCVS = new ColorfulSettingChangeEventContext.ContrastVignetteSetting();
	/// <summary>
	/// These skill presets are replaced by FillDefaultSkillSetting in Start, so values set on them
	/// in the inspector do not survive.
	/// </summary>
	public ColorfulSettingChangeEventContext.BrightnessContrastGammaSetting DefaultSkillBCGS = new ColorfulSettingChangeEventContext.BrightnessContrastGammaSetting();
	public ColorfulSettingChangeEventContext.HueSaturationValueSetting DefaultSkillHSVS = new ColorfulSettingChangeEventContext.HueSaturationValueSetting();

	//inital value placeholders
	ColorfulSettingChangeEventContext.ContrastVignetteSetting DefaultCVS = new ColorfulSettingChangeEventContext.ContrastVignetteSetting();
	/// <summary>
	/// Defaults applied by ResetDefault. They start as freshly constructed settings, so a reset
	/// enables every effect with those constructed values.
	/// </summary>
	ColorfulSettingChangeEventContext.BrightnessContrastGammaSetting DefaultBCGS = new ColorfulSettingChangeEventContext.BrightnessContrastGammaSetting();
	ColorfulSettingChangeEventContext.HueSaturationValueSetting DefaultHSVS = new ColorfulSettingChangeEventContext.HueSaturationValueSetting();
	ColorfulSettingChangeEventContext.VibranceSetting DefaultVS = new ColorfulSettingChangeEventContext.VibranceSetting();
	ColorfulSettingChangeEventContext.FastVignetteSetting DefaultFVS = new ColorfulSettingChangeEventContext.FastVignetteSetting();
	
	public override void Start()
	{
		base.Start();
		FillDefaultSkillSetting();
		// An unassigned effect is looked up on this GameObject; all five start disabled until an
		// event enables them.
		if(ContrastVignetteScript == null) { ContrastVignetteScript = GetComponent<ContrastVignette>(); }
		ContrastVignetteScript.enabled = false;
		if(BrightnessContrastGammaScript == null) { BrightnessContrastGammaScript = GetComponent<BrightnessContrastGamma>(); }
		BrightnessContrastGammaScript.enabled = false;
		if(HueSaturationValueScript == null) { HueSaturationValueScript = GetComponent<HueSaturationValue>(); }
		HueSaturationValueScript.enabled = false;
		if(VibranceScript == null) { VibranceScript = GetComponent<Vibrance>(); }
		VibranceScript.enabled = false;
		if(FastVignetteScript == null) { FastVignetteScript = GetComponent<FastVignette>();}
		FastVignetteScript.enabled = false;
	}	

	protected override void SubscribeForEvents()
	{
		base.SubscribeForEvents();
		Subscribe<ColorfulSettingChangeEvent>(OnColorfullSettingChange);
	}
	
	void OnColorfullSettingChange(EventContextBase context)
	{
		ColorfulSettingChangeEventContext ccContext = context as ColorfulSettingChangeEventContext;
		// The hue, contrast-vignette and brightness settings are replaced in the event context
		// itself; vibrance and fast vignette stay as sent.
		if (ccContext.DefaultSkill)
		{
			ccContext.HueSaturationValue = DefaultSkillHSVS;
			ccContext.ContrastVignette = DefaultSkillCVS;
			ccContext.BrightnessContrastGamma = DefaultSkillBCGS;
		}		
		// A reset wins over everything else in the event, the DefaultSkill swap just made
		// included.
		if (ccContext.ResetDefault) 
		{
			ResetDefault();
			return;
		}
		// An event that names only some effects turns off all the others.
		if (ccContext.ContrastVignette != null)
		{
			ContrastVignetteScript.enabled = true;
			SetContrastVignette(ccContext.ContrastVignette);
		}
		else
		{
			ContrastVignetteScript.enabled = false;
		}
		if (ccContext.BrightnessContrastGamma != null)
		{
			BrightnessContrastGammaScript.enabled = true;
			SetBrightnessContrastGamma(ccContext.BrightnessContrastGamma);
		}
		else
		{
			BrightnessContrastGammaScript.enabled = false;
		}
		if (ccContext.HueSaturationValue != null)
		{
			HueSaturationValueScript.enabled = true;
			SetHueSaturationValue(ccContext.HueSaturationValue);
		}
		else
		{
			HueSaturationValueScript.enabled = false;
		}
		if (ccContext.Vibrance != null)
		{
			VibranceScript.enabled = true;
			SetVibrance(ccContext.Vibrance);
		}
		else
		{
			VibranceScript.enabled = false;
		}
		if (ccContext.FastVignette != null)
		{
			FastVignetteScript.enabled = true;
			SetFastVignette(ccContext.FastVignette);
		}
		else
		{
			FastVignetteScript.enabled = false;
		}
	}
	
	void FillDefaultSkillSetting()
	{
		// Each preset is a new object assigned to its field, replacing whatever the field held
		// before.
		ColorfulSettingChangeEventContext.ContrastVignetteSetting cvs;
		cvs = new ColorfulSettingChangeEventContext.ContrastVignetteSetting();
		cvs.BlueChannel = 0.5f;
		cvs.Center = new Vector2(0.5f,0.5f);
		cvs.Contrast = 20;
		cvs.Darkness = 28;
		cvs.EdgeBleeding = 0;
		cvs.GreenChannel = 0.5f;
		cvs.RedChannel = 0.5f;
		cvs.Sharpness = 32;
		DefaultSkillCVS = cvs;
		ColorfulSettingChangeEventContext.BrightnessContrastGammaSetting bcgs;
		bcgs = new ColorfulSettingChangeEventContext.BrightnessContrastGammaSetting();
		bcgs.Brightness = 0;
		bcgs.Contrast = 0;
		bcgs.RedChannel = 0.5f;
		bcgs.GreenChannel = 0.5f;
		bcgs.BlueChannel = 0.5f;
		bcgs.Gamma = 1;
		DefaultSkillBCGS = bcgs;
		ColorfulSettingChangeEventContext.HueSaturationValueSetting hsvs;
		hsvs = new ColorfulSettingChangeEventContext.HueSaturationValueSetting();
		hsvs.Hue = 0;
		hsvs.Saturation = 0;
		hsvs.Value = 0;
		DefaultSkillHSVS = hsvs;
	}

	/// <summary>
	/// Unlike an event, a reset ignores the skill presets and applies the stored defaults; a null
	/// default disables its effect instead.
	/// </summary>
	public void ResetDefault()
	{
		if (DefaultCVS != null)
		{
			ContrastVignetteScript.enabled = true;
			SetContrastVignette(DefaultCVS);
		}
		else
		{
			ContrastVignetteScript.enabled = false;
		}
		if (DefaultBCGS != null)
		{
			BrightnessContrastGammaScript.enabled = true;
			SetBrightnessContrastGamma(DefaultBCGS);
		}
		else
		{
			BrightnessContrastGammaScript.enabled = false;
		}
		if (DefaultHSVS != null)
		{
			HueSaturationValueScript.enabled = true;
			SetHueSaturationValue(DefaultHSVS);
		}
		else
		{
			HueSaturationValueScript.enabled = false;
		}
		if (DefaultVS != null)
		{
			VibranceScript.enabled = true;
			SetVibrance(DefaultVS);
		}
		else
		{
			VibranceScript.enabled = false;
		}
		if (DefaultFVS != null)
		{
			FastVignetteScript.enabled = true;
			SetFastVignette(DefaultFVS);
		}
		else
		{
			FastVignetteScript.enabled = false;
		}
	}

	/// <summary>
	/// EdgeBleeding feeds EdgeBlending, and the three channel values go into ContrastCoeff.
	/// </summary>
	public void SetContrastVignette(ColorfulSettingChangeEventContext.ContrastVignetteSetting setting)
	{
		ContrastVignetteScript.Sharpness = setting.Sharpness;
		ContrastVignetteScript.Darkness = setting.Darkness;
		ContrastVignetteScript.Contrast = setting.Contrast;
		ContrastVignetteScript.ContrastCoeff.Set(setting.RedChannel, setting.GreenChannel, setting.BlueChannel);
		ContrastVignetteScript.EdgeBlending = setting.EdgeBleeding;
	}

	public void SetBrightnessContrastGamma(ColorfulSettingChangeEventContext.BrightnessContrastGammaSetting setting)
	{
		BrightnessContrastGammaScript.Brightness = setting.Brightness;
		BrightnessContrastGammaScript.Contrast = setting.Contrast;
		BrightnessContrastGammaScript.ContrastCoeff.Set(setting.RedChannel, setting.GreenChannel, setting.BlueChannel);
		BrightnessContrastGammaScript.Gamma = setting.Gamma;
	}

	/// <summary>
	/// Hue, Saturation and Value map onto the master controls of the effect.
	/// </summary>
	public void SetHueSaturationValue(ColorfulSettingChangeEventContext.HueSaturationValueSetting setting)
	{
		HueSaturationValueScript.MasterHue = setting.Hue;
		HueSaturationValueScript.MasterSaturation = setting.Saturation;
		HueSaturationValueScript.MasterValue = setting.Value;
	}

	public void SetVibrance(ColorfulSettingChangeEventContext.VibranceSetting setting)
	{
		// The amount and the per-channel weights are copied across unchanged.
		VibranceScript.Amount = setting.Vibrance;
		VibranceScript.RedChannel = setting.RedChannel;
		VibranceScript.GreenChannel = setting.GreenChannel;
		VibranceScript.BlueChannel = setting.BlueChannel;
	}

	public void SetFastVignette(ColorfulSettingChangeEventContext.FastVignetteSetting setting)
	{
		// Mode, centre, sharpness and darkness are copied as given.
		FastVignetteScript.Mode = setting.Mode;
		FastVignetteScript.Center = setting.Center;
		FastVignetteScript.Sharpness = setting.Sharpness;
		FastVignetteScript.Darkness = setting.Darkness;
	}
}
