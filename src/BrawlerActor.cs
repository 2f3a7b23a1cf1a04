/// <summary>
/// Enemy actor whose CanUseCover override returns false unconditionally.
/// </summary>
public class BrawlerActor : EnemyActor
{
    public override bool CanUseCover
    {
        get
        {
            return false;
        }
    }
}
