/// <summary>
/// Exposes a read-write Ammo.BulletAction under the name OnActionEnd.
/// </summary>
public interface IActionEndDelay
{

    Ammo.BulletAction OnActionEnd { get; set; }
}
