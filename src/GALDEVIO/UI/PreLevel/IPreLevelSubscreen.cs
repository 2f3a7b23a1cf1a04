namespace GALDEVIO.UI.PreLevel
{
    /// <summary>
    /// A tab of the pre-level screen that PreLevelScreenManager disables and re-enables.
    /// </summary>
    public interface IPreLevelSubscreen
    {
        void DisableSubscreen();
        void ReeanbleSubscreen();
    }
}
