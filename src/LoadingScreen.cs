/*
 * Shows a progress bar while the scene changes described by LoadingInfo run, and LoadingInfo must
 * be set before OnScreenEnable starts the coroutine. The coroutine first polls the unloading
 * operations every fixed update until all are done, then calls LoadingInfo.UnloadFinished, then
 * polls the load operation. When loading ends, it waits one frame, loads the level data for the
 * current profile and requests a fade-out. The fade-out's finish callback, NotifyLoadedLevel,
 * raises LevelLoadingCompleteEvent with the captured operation and scene name and deactivates this
 * screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingScreen : ScreenBase
{
    public Image LoadingScreenImage;

    public Slider ProgressBar;

    private AsyncOperation LoadingOpp;
    private string NextSceneName;
    public Coroutine LoadingCoroutine;
    [HideInInspector]
    public LoadingEventContext LoadingInfo;

    public override void OnScreenEnable()
    {
        base.OnScreenEnable();
        LoadingCoroutine = StartCoroutine(LoadingScreenCoroutine(LoadingInfo.LoadingOpperation, LoadingInfo.SceneName));
    }

    public void NotifyLoadedLevel()
    {
        // Runs later as the fade callback, so it uses the operation and scene name that the
        // coroutine copied into fields.
        Notify<LevelLoadingCompleteEvent>(new LoadingEventContext(this) { LoadingOpperation = LoadingOpp, SceneName = NextSceneName});
        GUIManager.DeactivateScreen(this);
    }

    private IEnumerator LoadingScreenCoroutine(AsyncOperation loadingOpperation, string sceneName)
    {
        ProgressBar.value = 0.0f;

        // The divisor is the number of unloads (or 1 if there are none), plus one when a scene
        // name is set. For example, two unloads and a scene give 3, so unloading fills at most 2/3
        // of the bar.
        int unloadCount = 0;
        if (LoadingInfo.UnloadingOperations != null && LoadingInfo.UnloadingOperations.Length > 0)
        {
            unloadCount = LoadingInfo.UnloadingOperations.Length;
        }
        else
        {
            unloadCount = 1;
        }

        if (LoadingInfo.SceneName != string.Empty) unloadCount++;

        float value = 0f;
        bool unloadFinished = false;
        while (!unloadFinished)
        {
            yield return new WaitForFixedUpdate();
            value = 0;
            // Reset on each pass and ANDed with every operation's isDone, so the loop exits only
            // once all of them have finished.
            unloadFinished = true;
            for (int i = 0; i < LoadingInfo.UnloadingOperations.Length; i++)
            {
                unloadFinished &= LoadingInfo.UnloadingOperations[i].isDone;
                value += LoadingInfo.UnloadingOperations[i].progress / unloadCount;
            }
            ProgressBar.value = value;
        }
        LoadingInfo.UnloadFinished(LoadingInfo);


        while (!LoadingInfo.LoadingOpperation.isDone)
        {
            // Recomputed on each pass as 1 divided by the unload count plus the load progress; for
            // example, two unloads and progress 0.3 give 0.8.
            ProgressBar.value = 1.0f / LoadingInfo.UnloadingOperations.Length;
            ProgressBar.value += LoadingInfo.LoadingOpperation.progress;
            yield return new WaitForFixedUpdate();
        }

        ProgressBar.value = 1.0f;

        LoadingOpp = LoadingInfo.LoadingOpperation;
        NextSceneName = LoadingInfo.SceneName;

        yield return null;
        DataPersistanceManager.Instance.LoadLevelData(GameControl.Instance.CurrentProfile);
        // NotifyLoadedLevel is passed as the fade-out finish action, so completion is reported
        // only after the fade.
        Notify<FadeOutRequestEvent>(new FadingEventContext(this, true, 0f, 1f, fadeOutFinishAction: NotifyLoadedLevel));

    }
}
