namespace GALDEVIO.UI
{
    // What happens when an action or skill is picked from the radial menu.
    public interface IOnSelectItemCallback
    {
        void TriggerOnSelectEvent(MyBehaviour myBehaviour);
    }
}
