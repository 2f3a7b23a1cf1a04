namespace GALDEVIO.UI
{
    /// <summary>
    /// The button hints a selected radial menu item can show (set per action/skill asset); the code
    /// names no value, so these name the battle inputs the hints stand for.
    /// </summary>
    public enum ButtonTips
    {
        ConfirmAction,
        Aim,
        Back,
        EndTurn,
        PanCamera,
    }
}
