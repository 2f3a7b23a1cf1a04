/*
 * Holds a single shared instance that pauses and resumes the game by setting the time scale of
 * Chronos global clocks. Pause requests from events or other code go through SetGamePaused, which
 * waits one frame and then zeroes or restores the clocks and sends a pause or unpause event.
 * Update applies a debug time scale changed by hotkeys, but not while a pause made through
 * PauseDeferred is active. Clocks are enabled in stages at startup by a coroutine.
 */
using Chronos;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TimeControl : MyBehaviour {
    public GlobalClock EverythingExceptPlayerClock;
    public GlobalClock PlayerClock;
    public GlobalClock PlayerRootOnlyClock;
    public GlobalClock RootClock;
    public GlobalClock GUIClock;
    public GlobalClock EnemyClock;
    public GlobalClock CameraClock;
    public GlobalClock DynamicObjectsClock;

    [Tooltip("This is a singleton.")]
    public static TimeControl Instance;

    [Tooltip("Determines whether the game is currently paused or not.")]
    private bool paused;
    /// <summary>
    /// Set together with paused in PauseDeferred, but SetSceneClocksTimescale never touches it, so
    /// it marks a pause that Update must not overwrite with the hotkey scale.
    /// </summary>
    private bool pausedByEvent;
    private float CurrentClockTimeScale = 1f;
    /// <summary>
    /// Update compares this with CurrentClockTimeScale and writes the clocks only when they differ,
    /// so each change is pushed once rather than every frame.
    /// </summary>
    private float PreviousClockTimescale = 1f;

    /// <summary>
    /// Hotkey scale saved when pausing and given back on unpause, e.g. 0.5 stays 0.5 after a pause.
    /// </summary>
    private float ClockTimescaleBeforePause = 1f;
    private float SkillTimescaleFactor = 1f;

    public bool GamePaused { get { return paused; } }
    
    /// <summary>
    /// When this script instantiates
    /// </summary>
    public override void Awake()
    {
        base.Awake();

        StartCoroutine(ClockSetupDelayed());

        
        // Check whether there's an existing instance of TimeControl
        if (Instance != null)
        {
            // A second instance only logs this error and then takes over the shared Instance.
            Debug.LogError("Multiple instances of TimeControl!");
        }

        // Register this as the instance
        Instance = this;
        PreviousClockTimescale = 1f;
        CurrentClockTimeScale = 1f;
        
    }

    /// <summary>
    /// On every Update
    /// </summary>
    public override void Update()
    {
        // Check if the clock timescale previously changed, and apply your stuff accordingly
        if (!pausedByEvent && !Mathf.Approximately(PreviousClockTimescale, CurrentClockTimeScale))
        {
            SetSceneClocksTimescale(CurrentClockTimeScale);
            PreviousClockTimescale = CurrentClockTimeScale;
        }

        // Decreasing and increasing global timescale via hotkeys
        if (InputControl.GetKeyDown("-") || InputControl.GetKeyDown("[-]"))
        {
            // Steps of 0.1 that never go below zero: from 0.05 the value goes to 0 rather than to
            // -0.05.
            if (CurrentClockTimeScale >= 0.1f) {
                CurrentClockTimeScale -= 0.1f;
            } else {
                CurrentClockTimeScale = 0f;
            }
        }
        if (InputControl.GetKeyDown("[+]") || InputControl.GetKeyDown("="))
        {
            // Below 100 the value grows by 0.1, so 99.95 becomes 100.05, and a later press sets it
            // to 100.
            if (CurrentClockTimeScale < 100f) {
                CurrentClockTimeScale += 0.1f;
            } else {
                CurrentClockTimeScale = 100f;
            }
        }
        // Just reset timescale to 1
        if (Input.GetKeyDown("o"))
        {
            CurrentClockTimeScale = 1f;
        }
    }

    /// <summary>
    /// Subscribe here for events
    /// </summary>
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<InputPauseEvent>(OnInputPauseEvent);
        Subscribe<ScreenChangesEvent>(OnScreenChange);
        Subscribe<AllGuiWindowsCloseEvent>(OnAllGuiWindowsClose);

        Subscribe<PlayerEntersCutsceneTriggerEvent>(OnPlayerEntersCutsceneTrigger);
        // Both cutscene start events run the same handler, so each must carry a
        // PlayerEntersCutsceneTriggerContext for the cast to succeed.
        Subscribe<TriggerCutsceneEvent>(OnPlayerEntersCutsceneTrigger);
        Subscribe<CutsceneEndsEvent>(OnCutsceneEnds);
    }

    private void OnScreenChange(EventContextBase context)
    {
        var c = context as ScreenChangeEventContext;

        // Only the main menu pauses; any other screen, or no screen, unpauses.
        if (c.ActiveScreen == null)
        {
            SetGamePaused(false);
        }
        else if (c.ActiveScreen is MainMenuScreen)
        {
            SetGamePaused(true);
        }
        else
        {
            SetGamePaused(false);
        }
    }

    private void OnPlayerEntersCutsceneTrigger(EventContextBase context)
    {
        var c = (PlayerEntersCutsceneTriggerContext)context;
        if (c.PauseGame)
            SetGamePaused(true);
    }

    private void OnCutsceneEnds(EventContextBase context)
    {
        SetGamePaused(false);
    }
    
    private void OnAllGuiWindowsClose(EventContextBase context)
    {
        SetGamePaused(false);
    }

    private void OnInputPauseEvent(EventContextBase context)
    {
        // paused still holds the old value while a deferred change waits, so two toggles in one
        // frame both request the same state.
        SetGamePaused(!GamePaused);   
    }
    
    public void SetGamePaused(bool pause)
    {
        StartCoroutine(PauseDeferred(pause));
    }

    private IEnumerator PauseDeferred(bool pause)
    {
        // Wait exactly one frame
        yield return null;

        // After the wait each request is checked against the current state, so pausing while
        // paused or unpausing while running does nothing.
        if (pause && !GamePaused)
        {
            Notify<GamePausesEvent>(new GamePausesContext(this));
            // Saved before zeroing so the unpause branch can restore the hotkey scale instead of
            // 1.
            ClockTimescaleBeforePause = CurrentClockTimeScale;
            SetSceneClocksTimescale(0f);
            paused = true;
            pausedByEvent = true;
        }
        else if (!pause && GamePaused)
        {
            SetSceneClocksTimescale(ClockTimescaleBeforePause);
            Notify<GameUnpausesEvent>(new GameUnpausesContext(this));
            paused = false;
            pausedByEvent = false;
        }
    }

    /// <summary>
    /// SETTER: Sets the Chronos Scene Clocks timescale to the value specified in 'timescale' parameter.
    /// </summary>
    /// <param name="timescale">e.g. 1f = normal timescale</param>
    private void SetSceneClocksTimescale(float timescale)
    {
        // paused is derived from the scale here, so a hotkey scale of 0 also reports the game as
        // paused while pausedByEvent stays false.
        Debug.Log("[TimeControl] Setting timescale of Scene Clocks to " + timescale);

        // If the game is set to pause (timescale 0)
        if (Mathf.Approximately(timescale, 0f))
        {
            paused = true;
        }
        else
        {
            paused = false;
        }
        
        // Only these three clocks are set here; the GUI, enemy, camera, dynamic-object and root
        // clocks are not changed by pausing.
        PlayerClock.localTimeScale = timescale;
        EverythingExceptPlayerClock.localTimeScale = timescale;
        PlayerRootOnlyClock.localTimeScale = timescale;

        
    }

    /// <summary>
    /// Root clock first, then the everything-except-player clock 0.05 s later, then the rest after
    /// another 0.05 s.
    /// </summary>
    public IEnumerator ClockSetupDelayed() {
        RootClock.enabled = true;

        yield return new WaitForSeconds(0.05f);

        EverythingExceptPlayerClock.enabled = true;

        yield return new WaitForSeconds(0.05f);

        PlayerClock.enabled = true;
        PlayerRootOnlyClock.enabled = true;
        GUIClock.enabled = true;
        EnemyClock.enabled = true;
        CameraClock.enabled = true;
        DynamicObjectsClock.enabled = true;
    }
}
