// Stand-in for the Colorful FX camera effects (not Colorful): renderer-only image effects that keep their fields; nothing is rendered.
using UnityEngine;

namespace Colorful
{
    public class BaseEffect : MonoBehaviour
    {
    }

    public class Vibrance : BaseEffect
    {
        public float Amount;
        public float RedChannel = 1f, GreenChannel = 1f, BlueChannel = 1f;
    }

    public class HueSaturationValue : BaseEffect
    {
        public float MasterHue, MasterSaturation, MasterValue;
    }

    public class FastVignette : BaseEffect
    {
        public enum ColorMode { Classic }

        public ColorMode Mode = ColorMode.Classic;
        public Vector2 Center = new Vector2(.5f, .5f);
        public float Sharpness = 10f;
        public float Darkness = 30f;
    }

    public class ContrastVignette : BaseEffect
    {
        public float Sharpness = 32f;
        public float Darkness = 28f;
        public float Contrast = 20f;
        public Vector3 ContrastCoeff = new Vector3(.5f, .5f, .5f);
        public float EdgeBlending;
    }

    public class BrightnessContrastGamma : BaseEffect
    {
        public float Brightness;
        public float Contrast;
        public Vector3 ContrastCoeff = new Vector3(.5f, .5f, .5f);
        public float Gamma = 1f;
    }

    public class GaussianBlur : BaseEffect
    {
        public float Amount = 1f;
    }

    public class BilateralGaussianBlur : BaseEffect
    {
        public float Amount = 1f;
    }
}
