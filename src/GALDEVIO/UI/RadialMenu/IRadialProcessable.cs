namespace GALDEVIO.UI.RadialMenu
{
    // A state of the radial menu toggler, stepped every frame.
    public interface IRadialProcessable
    {
        void ProcessState(float deltaTime);
    }
}
