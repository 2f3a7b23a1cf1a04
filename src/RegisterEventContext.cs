/// <summary>
/// Points to an InteractObjectControl and carries a Hide flag. The one-script constructor leaves
/// Hide false, while the three-argument one sets it.
/// </summary>
public class RegisterEventContext : EventContextBase {
    public RegisterEventContext(MyBehaviour source, InteractObjectControl script) : base(source) {
        InteractableScript = script;
    }
    public RegisterEventContext(MyBehaviour source, InteractObjectControl script, bool hide) : base(source) {
        InteractableScript = script;
        Hide = hide;
    }

    #region Getters/Setters
    public InteractObjectControl InteractableScript;
    #endregion

    public bool Hide;
}
