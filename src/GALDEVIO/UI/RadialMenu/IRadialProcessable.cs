namespace GALDEVIO.UI.RadialMenu
{
    /// <summary>
    /// A state of the radial menu toggler, stepped every frame.
    /// </summary>
    public interface IRadialProcessable
    {
        void ProcessState(float deltaTime);
    }
}
