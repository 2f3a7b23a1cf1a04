namespace GALDEVIO.UI.PreLevel
{
    // A tab of the pre-level screen that PreLevelScreenManager disables and re-enables.
    public interface IPreLevelSubscreen
    {
        void DisableSubscreen();
        void ReeanbleSubscreen();
    }
}
