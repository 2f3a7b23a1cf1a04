/// <summary>
/// Holds shared load state. The constructor sets only ReadyToLoad to false and ContinuedLoad; the
/// scene name, async operations, callbacks and LoadLevelData stay null or false until other code
/// fills them.
/// </summary>
public class LoadingEventContext : EventContextBase {
    public LoadingEventContext(MyBehaviour source, bool cont = false) : base(source) {
        ReadyToLoad = false;
        ContinuedLoad = cont;
    }

    public bool ReadyToLoad;
    public bool LoadLevelData;
    public UnityEngine.AsyncOperation LoadingOpperation;
    public string SceneName;
    public UnityEngine.AsyncOperation[] UnloadingOperations;
    public GameControl.AsyncOperationFinished UnloadFinished;
    public GameControl.AsyncOperationFinished LoadingFinished;

    public bool ContinuedLoad;
}
