namespace GALDEVIO.UI
{
    /// <summary>
    /// What happens when an action or skill is picked from the radial menu.
    /// </summary>
    public interface IOnSelectItemCallback
    {
        void TriggerOnSelectEvent(MyBehaviour myBehaviour);
    }
}
