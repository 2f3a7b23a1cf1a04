/// <summary>
/// Event context describing an explosion's camera effect: whether to shake the camera, plus shake
/// intensity and decay, each passed straight through from the constructor.
/// </summary>
public class ExplosiveObjectExplodesContext : EventContextBase
{
    public ExplosiveObjectExplodesContext(MyBehaviour eventSource, bool shakeCamera, float explosionCameraShakeIntensity, float explosionCameraShakeDecay) : base(eventSource)
    {
        ShakeCamera = shakeCamera;
        ExplosionCameraShakeIntensity = explosionCameraShakeIntensity;
        ExplosionCameraShakeDecay = explosionCameraShakeDecay;
    }

    public bool ShakeCamera { get; set; }
    public float ExplosionCameraShakeIntensity { get; set; }
    public float ExplosionCameraShakeDecay { get; set; }
}
