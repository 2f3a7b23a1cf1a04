using System;

namespace GALDEVIO.UI.RadialMenu
{
    /// <summary>
    /// Represents the Radial menu disabled state.
    /// Disables the radial menu, simple as that.
    /// </summary>
    public class RadialDisabledState : IRadialProcessable
    {
        /// <summary>
        /// The callback runs at once during construction, so each new instance fires it exactly
        /// once. It must not be null.
        /// </summary>
        public RadialDisabledState(Action onDisabled)
        {
            onDisabled();
        }

        public void ProcessState(float deltaTime) { }
    }
}
