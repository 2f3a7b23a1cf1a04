namespace GALDEVIO.UI.RadialMenu
{
    /// <summary>
    /// Represents the Radial menu enabled state.
    /// It pretty much works as a void process but keeping the state during the com would increase readability somehow.
    /// </summary>
    public class RadialEnabledState : IRadialProcessable
    {
        /// <summary>
        /// This state does nothing per frame. Its type alone is what IsEnabled checks.
        /// </summary>
        public RadialEnabledState() { }

        public void ProcessState(float deltaTime) { }
    }
}
