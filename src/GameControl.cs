/*
 * Runs a game session over an event hub. It owns the three player profiles, the player object,
 * checkpoint and respawn state, and a chain of additive scene loads. Handlers registered in
 * SubscribeForEvents turn UI and gameplay events into profile edits, saves and level changes. A
 * level change runs UnloadStackedScenes, which fades out, unloads every scene in LoadedSceneStack
 * and publishes a LoadingEventContext. That context's UnloadFinished callback (LevelsUnloaded or
 * OnLevelUnloadRespawnPlayer) starts the additive load and installs LevelLoaded, which fades back
 * and raises LevelLoadingCompleteEvent; OnLevelLoaded handles that event here, placing the player
 * and configuring the scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;

using Random = UnityEngine.Random;

/// <summary>
/// Subscribe, Notify, Unsubscribe and Log come from SystemHub. Every handler receives an
/// EventContextBase and casts it to the context type its event carries; a context of another type
/// makes the cast yield null.
/// </summary>
public class GameControl : SystemHub
{
    /// <summary>
    /// Assigned in Start, not Awake, so code that reads it during its own Awake sees null or an
    /// older instance.
    /// </summary>
    [Tooltip("This is a singleton.")]
    public static GameControl Instance;
    public Texture2D MouseCursorTexture;
    public Transform PlayerPrefab;

    [Header("Demo stuff")]
    [Tooltip("How long to wait before respawn")]
    public float RespawnDelay = 1.5f;

    /// <summary>
    /// Replaced by each PlayerEntersRespawnPointEvent and by SetCheckPoint, and swapped for the
    /// checkpoint's child point when a death falls back to the checkpoint.
    /// </summary>
    [Tooltip("Respawn point that will be used when the Player is respawned now")]
    private RespawnPointSystemHub CurrentRespawnPoint;
    /// <summary>
    /// Read by UpdateCurrentProfile for the checkpoint tag, so saves made while it is null fail
    /// there.
    /// </summary>
    private LevelCheckpointSystemHub CurrentCheckpoint;
    /// <summary>
    /// Set by NextRespawnOnCheckpointEvent or by a death that falls back to the checkpoint, and
    /// cleared after each RespawnStartsEvent sent from this class.
    /// </summary>
    private bool RespawnOnCheckpoint;

    [Tooltip("Whether mouse cursor is visible while in game or not")]
    private bool mouseCursorVisible;
    public bool MouseCursorVisible
    {
        get { return mouseCursorVisible; }
        // The setter is private, so only view-mode and battle handlers here change cursor
        // visibility; each change also reaches Cursor.visible through ToggleMouseCursorVisibility.
        private set {
            ToggleMouseCursorVisibility(value);
            mouseCursorVisible = value;
            Log("Cursor set to " + value.ToString());
        }
    }
    public GUIControl.GameViewMode ViewMode;
    public LevelInfo InfoAboutCurrentLevel;

    /// <summary>
    /// Off-screen parking spot: new players spawn here during loads, and the current player is
    /// moved here once the fade-out finishes, so nothing is visible while scenes change.
    /// </summary>
    public Vector3 TransitionPosition = new Vector3(1000, -1000);

    public PlayerProfileScript[] AllProfiles;
    [ReadOnly]
    public int ProfileIndex;
    /// <summary>
    /// AllProfiles has three entries after Start, so ProfileIndex must stay in 0..2; any other
    /// value throws from the array access.
    /// </summary>
    public PlayerProfileScript CurrentProfile
    {
        get
        {
            return AllProfiles[ProfileIndex];
        }
    }

    [HideInInspector]
    public PlayerSystemHub Player;
    /// <summary>
    /// The HUD of an active battle arena's player actor wins; outside a battle the HUD follows the
    /// free player's primary weapon, with Eldorado for an EldoradoWeapon and Jack for any other
    /// weapon.
    /// </summary>
    public PlayerActor.HUDType CurrentHud
    {
        get
        {
            if (BattleArenaInputController.Instance.CurrentBattleArena != null)
            {
                PlayerActor player = 
                    BattleArenaInputController.Instance.CurrentBattleArena.ActorManager.PlayerActor;
                // An arena with no player actor yet shows no HUD rather than falling through to
                // the free player.
                if (player == null)
                    return PlayerActor.HUDType.None;
                return player.RealHUD; //Because we have to be battling for the battle arena.
            }
            if (Player == null || Player.Actor == null || Player.Actor.PrimaryWeapon == null)
            {
                return PlayerActor.HUDType.None;
            }
            else if (Player.Actor.PrimaryWeapon is EldoradoWeapon)
            {
                return PlayerActor.HUDType.Eldorado;
            }
            else
            {
                return PlayerActor.HUDType.Jack;
            }
        }
    }
    public string LevelNameToLoadOnNewGame = "Chapter 1";

    /// <summary>
    /// Maps a chapter to the one that follows it; GetSuccessorChapter falls back to entry 0 when
    /// the current scene is not listed, so the table must have at least one entry.
    /// </summary>
    public SceneSuccessor[] ChapterTable;
    private LoadingEventContext LoadingContext;

    /// <summary>
    /// Names of the scenes loaded additively, in load order; the last entry is treated as the
    /// current chapter. It is emptied each time the scenes are unloaded.
    /// </summary>
    private List<string> LoadedSceneStack = new List<string>();

    /// <summary>
    /// Set when a new game starts loading and cleared in LevelLoaded, so repeated New Game clicks
    /// during a load are ignored.
    /// </summary>
    private bool Loading = false;

    /// <summary>
    /// Signature of the UnloadFinished and LoadingFinished callbacks stored on LoadingEventContext.
    /// </summary>
    public delegate void AsyncOperationFinished(EventContextBase context);

    public override void Awake()
    {
        base.Awake();
    }

    public override void Start()
    {
        base.Start();

        ProCamera2D ProCameraObject = FindObjectOfType<ProCamera2D>();

        // A second instance is only logged; the newer one still replaces Instance below.
        if (Instance != null)
        {
            Debug.LogError("Multiple instances of GameControl!");
        }
        
        Instance = this;

        AllProfiles = new PlayerProfileScript[3];
        // The listeners fill Context.AllSkills and AllWeapons during this Notify, so the keyword
        // lists are ready when the loop below reads them.
        RequestUnlockablesEventContext Context = new RequestUnlockablesEventContext(this);
        Notify<RequestUnlockablesEvent>(Context, false);

        for (int i = 0; i < AllProfiles.Length; i++)
        {
            AllProfiles[i] = new PlayerProfileScript();
            AllProfiles[i].ProfileID = i;
            AllProfiles[i].SetSkillsKeyWords(Context.AllSkills);
            AllProfiles[i].SetWeaponsKeyWords(Context.AllWeapons);
        }
        // Runs after the three empty profiles exist, so saved data has slots to fill.
        DataPersistanceManager.Instance.PopulateProfiles();

        MouseCursorVisible = false;
        // The hotspot at Vector2.zero puts the click point at the texture's top-left corner.
        Cursor.SetCursor(MouseCursorTexture, Vector2.zero, CursorMode.Auto);

        // The cursor is confined to the window only in builds, leaving it free while testing in
        // the editor.
        if (!Application.isEditor)
            Cursor.lockState = CursorLockMode.Confined;

        Application.targetFrameRate = 60;
        // Seeds Unity's random generator from the system tick count so each run gets a different
        // sequence.
        Random.InitState(Environment.TickCount);

        // Null when no level scene is open at start; GameStartDelayLevelNotification uses that to
        // choose between the menu path and the direct-level path.
        InfoAboutCurrentLevel = FindObjectOfType<LevelInfo>();
        StartCoroutine(GameStartDelayLevelNotification());
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        Subscribe<GameViewChangeEvent>(OnGameViewModeChange);

        Subscribe<AllGuiWindowsCloseEvent>(OnAllGuiWindowClose);

        Subscribe<CurrentProfileRequestEvent>(OnProfileRequest);

        Subscribe<OnDeleteProfileEvent>(OnDeleteProfile);

        Subscribe<RecieveCashEvent>(OnCashRecieve);
        Subscribe<PlayerEntersRespawnPointEvent>(OnPlayerEntersRespawnPoint);
        Subscribe<SaveLevelStateEvent>(OnCheckpointTaken);
        Subscribe<CollectibleTakenEvent>(OnCollectibleTaken);
        Subscribe<NextRespawnOnCheckpointEvent>(OnNextRespawnDirective);

        Subscribe<BattleEnteredEvent>(OnBattleEnter);
        Subscribe<BattleEndsEvent>(OnBattleEnd);

        Subscribe<HasTagRequestEvent>(OnTagRequest);
        Subscribe<AddTagEvent>(OnAddTag);
        Subscribe<RemoveTagsEvent>(OnRemoveTag);

        Subscribe<OnRestartFromCheckpointPauseScreenEvent>(OnRestartFromCheckpoint);
        Subscribe<OnRestartLevelDefeatScreenEvent>(OnLevelRestart);
        // Retry after defeat takes the same path as restarting from checkpoint on the pause
        // screen: the chapter reloads and its saved level data is applied.
        Subscribe<OnDefeatRetryEvent>(OnRestartFromCheckpoint);

        Subscribe<PlayerDiesEvent>(OnPlayerDies);
        // Respawning also hides the cursor, through the same handler used when a battle ends.
        Subscribe<RespawnStartsEvent>(OnBattleEnd);

        Subscribe<NewGameClickedEvent>(OnNewGameClicked);
        Subscribe<LoadLevelEvent>(OnLoadLevelPress);
        Subscribe<LevelLoadingCompleteEvent>(OnLevelLoaded);
        Subscribe<OnRestartLevelEvent>(OnLevelRestart);
        Subscribe<OnChapterSelectedEvent>(OnChapterSelect);

        Subscribe<OnExitToMainMenuEvent>(OnExitToMainMenu);
    }

    /// <summary>
    /// Adds the amount to the current profile as is, so a negative IntValue lowers the money.
    /// </summary>
    private void OnCashRecieve(EventContextBase context)
    {
        IntEventContext Context = context as IntEventContext;
        CurrentProfile.MoneyAmount += Context.IntValue;
    }

    /// <summary>
    /// Saves against CurrentCheckpoint, which must already be set.
    /// </summary>
    private void OnCollectibleTaken(EventContextBase context)
    {
        UpdateCurrentProfile(CurrentCheckpoint);
        DataPersistanceManager.Instance.SaveProfileData(CurrentProfile);
    }
    
    private void OnExitToMainMenu(EventContextBase context)
    {
        StartCoroutine(UnloadStackedScenesOnExitToMenu());
    }

    /// <summary>
    /// Reloads the profile's current chapter with loadData true, so the saved state of the last
    /// checkpoint is applied after the reload.
    /// </summary>
    private void OnRestartFromCheckpoint(EventContextBase context)
    {
        ReloadLevel(CurrentProfile.CurrentChapterName, true);
    }

    /// <summary>
    /// Removes the profile file "Profile&lt;id&gt;.bws" and one "&lt;chapter
    /// tag&gt;_profile&lt;id&gt;.dbq" file per chapter tag; for id 1 the first is "Profile1.bws".
    /// Files that do not exist are skipped.
    /// </summary>
    private void OnDeleteProfile(EventContextBase context)
    {
        OnDeleteProfileEventContext Context = context as OnDeleteProfileEventContext;
        
        string FileName = "Profile" + Context.ProfileID.ToString() + ".bws";
        if (ES2.Exists(FileName))
        {
            ES2.Delete(FileName);
        }

        for (int i = 0; i < PlayerProfileScript.CHAPTER_TAGS.Length; i++)
        {
            FileName = PlayerProfileScript.CHAPTER_TAGS[i] + "_profile" + Context.ProfileID.ToString() + ".dbq";

            if (ES2.Exists(FileName))
            {
                ES2.Delete(FileName);
            }
        }

        Debug.Log("Deleting profile " + Context.ProfileID.ToString());
        // The fresh slot keeps its number and the unlockable keywords, as the profiles made in Start.
        RequestUnlockablesEventContext unlockables = new RequestUnlockablesEventContext(this);
        Notify<RequestUnlockablesEvent>(unlockables, false);
        AllProfiles[Context.ProfileID] = new PlayerProfileScript();
        AllProfiles[Context.ProfileID].ProfileID = Context.ProfileID;
        AllProfiles[Context.ProfileID].SetSkillsKeyWords(unlockables.AllSkills);
        AllProfiles[Context.ProfileID].SetWeaponsKeyWords(unlockables.AllWeapons);
    }

    /// <summary>
    /// Indexes 0 to 2 return that slot, matching the three profiles built in Start; any other
    /// index, such as the -1 used by this class, returns the current profile.
    /// </summary>
    private void OnProfileRequest(EventContextBase context)
    {
        RequestProfileEventContext Context = context as RequestProfileEventContext;

        switch (Context.ProfileIndex)
        {
            case 0:
            case 1:
            case 2:
                Context.Profile = AllProfiles[Context.ProfileIndex];
                break;
            default:
                Context.Profile = CurrentProfile;
                break;
        }
    }

    private void OnDefeatRetry(EventContextBase context)
    {
        StartCoroutine(DelayedRespawn());
    }

    /// <summary>
    /// Each tag first goes through CheckForTagExclusivity and is added only if missing, so the
    /// profile never holds a duplicate. After the whole batch, one achievement check runs against
    /// the current profile.
    /// </summary>
    private void OnAddTag(EventContextBase context)
    {
        TagEventContext Context = context as TagEventContext;

        for (int i = 0; i < Context.Tags.Count; i++)
        {
            CurrentProfile.CheckForTagExclusivity(Context.Tags[i]);
            if (!CurrentProfile.Tags.Contains(Context.Tags[i]))
            {
                CurrentProfile.AddTag(Context.Tags[i]);
            }
        }
        Notify<CheckProfileForAchievmentsEvent>(new RequestProfileEventContext(this, -1) { Profile = CurrentProfile });
    }

    /// <summary>
    /// Response is true only when every requested tag is on the profile, compared ignoring case;
    /// the first missing tag stops the search with false. An empty request list answers true.
    /// </summary>
    private void OnTagRequest(EventContextBase context)
    {
        TagEventContext Context = context as TagEventContext;

        for (int i = 0; i < Context.Tags.Count; i++)
        {
            bool Found = false;
            for (int j = 0; j < CurrentProfile.Tags.Count; j++)
            {
                if (String.Compare(CurrentProfile.Tags[j], Context.Tags[i], true) == 0)
                {
                    Found = true;
                    break;
                }
            }
            if (!Found)
            {
                Context.Response = false;
                return;
            }
        }
        Context.Response = true;
    }
    
    /// <summary>
    /// Tags not on the profile are skipped, so removing an absent tag does nothing.
    /// </summary>
    private void OnRemoveTag(EventContextBase context)
    {
        TagEventContext Context = context as TagEventContext;
        for (int i = 0; i < Context.Tags.Count; i++)
        {
            if (CurrentProfile.Tags.Contains(Context.Tags[i]))
            {
                CurrentProfile.RemoveTag(Context.Tags[i]);
            }
        }
    }

    private void OnNextRespawnDirective(EventContextBase context)
    {
        RespawnOnCheckpoint = true;
    }

    /// <summary>
    /// Menu, shop, battle and summary modes show the cursor; free play, loading and cinematic modes
    /// hide it. Any other mode keeps the current visibility, but ViewMode is still updated.
    /// </summary>
    private void OnGameViewModeChange(EventContextBase context)
    {
        GameViewChangeEventContext Context = context as GameViewChangeEventContext;

        ViewMode = Context.CurrentGameViewMode;

        switch (ViewMode)
        {
            case GUIControl.GameViewMode.MainMenu:
            case GUIControl.GameViewMode.BattleArena:
            case GUIControl.GameViewMode.BountyBoard:
            case GUIControl.GameViewMode.GunShop:
            case GUIControl.GameViewMode.PauseMenu:
            case GUIControl.GameViewMode.SummaryScreen:
            case GUIControl.GameViewMode.PreLevelScreen:
            case GUIControl.GameViewMode.DeadOrAlive:

                MouseCursorVisible = true;
                break;

            case GUIControl.GameViewMode.InGameFree:
            case GUIControl.GameViewMode.LoadingScreen:
            case GUIControl.GameViewMode.Cinematic:
            case GUIControl.GameViewMode.Cutscene:
            case GUIControl.GameViewMode.Dialogue:

                MouseCursorVisible = false;
                break;
            default:
                break;
        }
    }

    private void OnBattleEnd(EventContextBase context)
    {
        MouseCursorVisible = false;
    }

    private void OnBattleEnter(EventContextBase context)
    {
        MouseCursorVisible = true;
    }

    /// <summary>
    /// Advances to the chapter after the last loaded scene. The "&lt;main_menu&gt;" successor,
    /// matched case-sensitively, leaves for the menu; any other successor is unlocked, saved as the
    /// profile's chapter with an empty checkpoint tag, and loaded.
    /// </summary>
    private void OnLoadLevelPress(EventContextBase context)
    {
        string Chapter = GetSuccessorChapter();
        Notify<TimerStopEvent>(new EventContextBase(this));
        if (String.Compare(Chapter, "<main_menu>") == 0)
        {
            StartCoroutine(UnloadStackedScenesOnExitToMenu());
        }
        else
        {
            // A player must exist before UpdateCurrentProfile below reads its weapons, so one is
            // spawned at the parking spot if there is none.
            if (Player == null)
            {
                GameObject NewPlayer = Instantiate(PlayerPrefab.gameObject, TransitionPosition, Quaternion.identity);
                Player = NewPlayer.GetComponent<PlayerSystemHub>();
                Notify<SetProfileDataEvent>(new RequestProfileEventContext(this, -1) { Profile = CurrentProfile });

                Notify<CameraAddTargetEvent>(new CameraTargetEventContext(this, NewPlayer.transform, ProCamera2DController.CameraMode.FocusFixed, 1.0f, false));
            }

            // Snapshots the current run before the chapter name and checkpoint tag are overwritten
            // for the next chapter.
            UpdateCurrentProfile(CurrentCheckpoint);
            PlayerProfileScript.UnlockPair LockInfo = CurrentProfile.GetChapterLock(Chapter);
            // Mark the chapter as unlocked
            if (LockInfo != null)
            {
                LockInfo.Locked = false;
                CurrentProfile.CurrentChapterName = Chapter;
                CurrentProfile.CheckpointTag = string.Empty;
            }

            DataPersistanceManager.Instance.SaveProfileData(CurrentProfile);
            // StartCoroutine runs UnloadStackedScenes up to its first yield, and the coroutine
            // creates a fresh LoadingContext before that point, so the fields set next configure
            // that new context before it is published.
            StartCoroutine(UnloadStackedScenes(true));
            LoadingContext.UnloadFinished = LevelsUnloaded;
            LoadingContext.SceneName = Chapter;
        }
    }

    /// <summary>
    /// CurrentCheckpoint is set first because UpdateCurrentProfile reads its tag; the profile and
    /// the checkpoint's level data are then written together.
    /// </summary>
    private void OnCheckpointTaken(EventContextBase context)
    {
        CheckpointTakenEventContext Context = context as CheckpointTakenEventContext;
        
        CurrentCheckpoint = Context.SaveData.Checkpoint;

        UpdateCurrentProfile(CurrentCheckpoint);
        DataPersistanceManager.Instance.SaveProfileData(CurrentProfile);
        DataPersistanceManager.Instance.SaveLevelData(CurrentProfile, Context.SaveData);
    }

    /// <summary>
    /// Handles the LevelLoadingCompleteEvent raised at the end of WaitForFadeAfterLoad. The loaded
    /// scene becomes the top of the stack, and the rest runs only if that scene contains a
    /// LevelInfo.
    /// </summary>
    private void OnLevelLoaded(EventContextBase context)
    {
        LoadingEventContext Context = context as LoadingEventContext;

        LoadedSceneStack.Add(Context.SceneName);
        InfoAboutCurrentLevel = FindObjectOfType<LevelInfo>();
        if (InfoAboutCurrentLevel != null)
        {
            // Refills the entry checkpoint's stored health, blood, dynamite and potions from the
            // new player before any respawn can read them.
            ResetDefaultCheckpoint();
            // A checkpoint kept from a reload with data survives; only when none is set does the
            // level's entry checkpoint become current.
            if (CurrentCheckpoint == null && InfoAboutCurrentLevel.EntryCheckPoint != null)
            {
                SetCheckPoint(InfoAboutCurrentLevel.EntryCheckPoint);
            }

            DataPersistanceManager.Instance.LoadLocalizedDialogues(InfoAboutCurrentLevel.SceneTag);
            DataPersistanceManager.Instance.LoadLocalizedSubtitles(InfoAboutCurrentLevel.SceneTag);

            Notify<LevelLoadFinishedEvent>(new LoadFinishedEventContext(this, CurrentProfile,
                                                       CurrentCheckpoint, Context.ContinuedLoad));
            
            // The camera is moved to the checkpoint at z = -20 along with the player, so it starts
            // over the spawn point instead of panning from the parking spot.
            Player.transform.position = CurrentCheckpoint.transform.position;
            ProCamera2D.Instance.transform.position = new Vector3(CurrentCheckpoint.transform.position.x,
                                                                  CurrentCheckpoint.transform.position.y,
                                                                  -20);

            Notify<CameraAddTargetEvent>(new CameraTargetEventContext(this, Player.transform, ProCamera2DController.CameraMode.FocusFixed, 1.0f, false));
            SetupScene();
        }
    }

    /// <summary>
    /// The profile's saved chapter is loaded, or LevelNameToLoadOnNewGame when the chapter name is
    /// null or empty. Level data is applied only when the slot is not empty.
    /// </summary>
    private void OnNewGameClicked(EventContextBase context)
    {
        if (Loading) return;

        ProfileSelectedEventContext Context = context as ProfileSelectedEventContext;

        ProfileIndex = Context.ProfileIndex;
        Debug.Log("Profile set to " + ProfileIndex.ToString());
        // Any previous player is destroyed and a new one spawned at the parking spot, so profile
        // data and the camera target attach to a fresh object.
        if (Player != null)
        {
            Destroy(Player.gameObject);
        }
        GameObject NewPlayer = Instantiate(PlayerPrefab.gameObject, TransitionPosition, Quaternion.identity);
        Player = NewPlayer.GetComponent<PlayerSystemHub>();
        Notify<SetProfileDataEvent>(new RequestProfileEventContext(this, -1) { Profile = CurrentProfile });

        Notify<CameraAddTargetEvent>(new CameraTargetEventContext(this, NewPlayer.transform, ProCamera2DController.CameraMode.FocusFixed, 1.0f, false));

        string Name = CurrentProfile.CurrentChapterName == null || CurrentProfile.CurrentChapterName == string.Empty ?
                                                                                      LevelNameToLoadOnNewGame :
                                                                                      CurrentProfile.CurrentChapterName;
        Loading = true;
        LoadLevelWithName(Name, !CurrentProfile.EmptySlot);
    }

    /// <summary>
    /// Clears the chapter's saved level data and reloads without applying data, so the chapter
    /// restarts from its initial state.
    /// </summary>
    private void OnLevelRestart(EventContextBase context)
    {
        DataPersistanceManager.Instance.ClearLevelData(CurrentProfile, CurrentProfile.CurrentChapterName);
        ReloadLevel(CurrentProfile.CurrentChapterName);
    }
    
    /// <summary>
    /// Selects the profile, wipes saved level data for the chosen chapter, spawns a new player and
    /// loads that chapter; level data is requested unless the slot is empty.
    /// </summary>
    private void OnChapterSelect(EventContextBase context)
    {
        OnChapterSelectedEventContext Context = context as OnChapterSelectedEventContext;

        ProfileIndex = Context.ProfileID;
        Debug.Log("Profile set to " + ProfileIndex.ToString());
        if (Player != null)
        {
            Destroy(Player.gameObject);
        }

        DataPersistanceManager.Instance.ClearLevelData(CurrentProfile, Context.ChapterTag);

        GameObject NewPlayer = Instantiate(PlayerPrefab.gameObject, TransitionPosition, Quaternion.identity);
        Player = NewPlayer.GetComponent<PlayerSystemHub>();
        Notify<SetProfileDataEvent>(new RequestProfileEventContext(this, -1) { Profile = CurrentProfile });

        Notify<CameraAddTargetEvent>(new CameraTargetEventContext(this, NewPlayer.transform, ProCamera2DController.CameraMode.FocusFixed, 1.0f, false));
        LoadLevelWithName(Context.ChapterTag, !CurrentProfile.EmptySlot);
    }

    private void OnPlayerEntersRespawnPoint(EventContextBase context)
    {
        PlayerEntersRespawnPointContext Context = (PlayerEntersRespawnPointContext)context;
        Log("Player enters respawn point at " + Context.CurrentlyActiveRespawnPoint);

        CurrentRespawnPoint = Context.CurrentlyActiveRespawnPoint;
    }

    /// <summary>
    /// SmallDeath selects between an immediate respawn and the defeat screen, as worked out in
    /// RespawnAtCurrentlyActiveRespawnPoint.
    /// </summary>
    private void OnPlayerDies(EventContextBase context)
    {
        PlayerDiesEventContext Context = context as PlayerDiesEventContext;
        StartCoroutine(RespawnAtCurrentlyActiveRespawnPoint(Context.HealthChange, Context.SmallDeath));
    }

    private void OnAllGuiWindowClose(EventContextBase context)
    {
    }

    /// <summary>
    /// Fires once: the handler removes itself after starting the transition, so later camera
    /// arrivals do not replay it.
    /// </summary>
    private void OnCameraTargetReached(EventContextBase context)
    {
        ProCamera2DTransitionsFX.Instance.TransitionEnter();
        Unsubscribe<CameraReachedTargetEvent>(OnCameraTargetReached);
    }

    /// <summary>
    /// Unlike LoadLevelWithName, the unload callback destroys and recreates the player before the
    /// scene loads, and level data defaults to not loaded.
    /// </summary>
    public void ReloadLevel(string sceneName, bool loadData = false)
    {
        StartCoroutine(UnloadStackedScenes(false));
        LoadingContext.UnloadFinished = OnLevelUnloadRespawnPlayer;
        LoadingContext.LoadLevelData = loadData;
        LoadingContext.SceneName = sceneName;
    }

    /// <summary>
    /// Sets the callback, data flag and scene on the LoadingContext that the started
    /// UnloadStackedScenes has just created; the player object is kept.
    /// </summary>
    public void LoadLevelWithName(string sceneName, bool loadLevelData = true)
    {
        StartCoroutine(UnloadStackedScenes(false));
        LoadingContext.UnloadFinished = LevelsUnloaded;
        LoadingContext.LoadLevelData = loadLevelData;
		LoadingContext.SceneName = sceneName;
    }

    /// <summary>
    /// Passing null clears both the checkpoint and the respawn point; otherwise the respawn point
    /// becomes the checkpoint's child point.
    /// </summary>
    public void SetCheckPoint(LevelCheckpointSystemHub checkpoint)
    {
        if (checkpoint == null)
        {
            CurrentCheckpoint = null;
            CurrentRespawnPoint = null;
        }
        else
        {
            CurrentCheckpoint = checkpoint;
            CurrentRespawnPoint = checkpoint.ChildRespawnPoint;
        }
    }

    public void ToggleMouseCursorVisibility(bool isVisible)
    {
        Cursor.visible = isVisible;
    }

    /// <summary>
    /// Copies the live run into the current profile: chapter, checkpoint tag, skill path, weapon
    /// ownership, equipped weapons, skill levels and level stage. The checkpoint,
    /// InfoAboutCurrentLevel and Player must all be non-null.
    /// </summary>
    public void UpdateCurrentProfile(LevelCheckpointSystemHub checkpoint)
    {
        CurrentProfile.CurrentChapterName = InfoAboutCurrentLevel.SceneName;
        CurrentProfile.CheckpointTag = checkpoint.CheckpointTag;
        CurrentProfile.SelectedPath = SkillManager.Instance.SelectedPath;
        
        // Every known weapon is written, adding its tag on first sight and overwriting its
        // purchase flag after that.
        for (int i = 0; i < UnlockableManager.Instance.PlayerWeapons.Length; i++)
        {
            WeaponBase Weapon = UnlockableManager.Instance.PlayerWeapons[i];
            if (!CurrentProfile.WeaponsOwned.ContainsKey(Weapon.Tag))
            {
                CurrentProfile.WeaponsOwned.Add(Weapon.Tag, Weapon.Purchased);
            }
            else
            {
                CurrentProfile.WeaponsOwned[Weapon.Tag] = Weapon.Purchased;
            }
        }
        CurrentProfile.CurrentWeapon = Player.WeaponControls.PrimaryWeapon.Tag;
        if (Player.WeaponControls.ExplosiveWeapon != null)
            CurrentProfile.DynamiteWeapon = Player.WeaponControls.ExplosiveWeapon.Tag;
        else
            CurrentProfile.DynamiteWeapon = "<none>";

        SkillBase[] Skills = SkillManager.Instance.CurrentSkills;
        if (Skills != null)
        {
            for (int i = 0; i < Skills.Length; i++)
            {
                CurrentProfile.SkillsLevel[Skills[i].Tag] = Skills[i].CurrentLevel;
            }
        }

        CurrentProfile.LevelStage = InfoAboutCurrentLevel.LevelStage;
    }

    /// <summary>
    /// The reverse of UpdateCurrentProfile, and it does nothing while there is no player. Skills
    /// missing from the profile reset to NotLearned and weapons missing from it become unpurchased,
    /// so nothing carries over from a previous profile.
    /// </summary>
    public void UpdateDataByProfile(PlayerProfileScript profile)
    {
        if (Player != null)
        {
            SkillManager.Instance.SelectedPath = profile.SelectedPath;
            for (int i = 0; i < UnlockableManager.Instance.AllSkills.Length; i++)
            {
                SkillBase.SkillLevel Level = SkillBase.SkillLevel.NotLearned;
                if (profile.SkillsLevel.TryGetValue(UnlockableManager.Instance.AllSkills[i].Tag, out Level))
                {
                    UnlockableManager.Instance.AllSkills[i].CurrentLevel = Level;
                }
                else
                {
                    UnlockableManager.Instance.AllSkills[i].CurrentLevel = SkillBase.SkillLevel.NotLearned;
                }
            }
            for (int i = 0; i < UnlockableManager.Instance.PlayerWeapons.Length; i++)
            {
                bool Owned = false;
                if (profile.WeaponsOwned.TryGetValue(UnlockableManager.Instance.PlayerWeapons[i].Tag, out Owned))
                {
                    UnlockableManager.Instance.PlayerWeapons[i].Purchased = Owned;
                }
                else
                {
                    UnlockableManager.Instance.PlayerWeapons[i].Purchased = false;
                }
            }

            // The HUD defaults to Jack and switches to Eldorado only when the stored primary
            // weapon is an EldoradoWeapon.
            PlayerActor.HUDType HudToShow = PlayerActor.HUDType.Jack;

            WeaponBase Weapon = UnlockableManager.Instance.GetWeaponByTag(profile.CurrentWeapon);
            if (Weapon != null)
            {
                // The as casts give null when the stored weapon is not of the expected class.
                Player.WeaponControls.PickPrimaryWeapon(Weapon as ColtWeapon);
                if (Weapon is EldoradoWeapon)
                {
                    HudToShow = PlayerActor.HUDType.Eldorado;
                }
            }

            Weapon = UnlockableManager.Instance.GetWeaponByTag(profile.DynamiteWeapon);
            if (Weapon != null)
            {
                Player.WeaponControls.PickExplosiveWeapon(Weapon as DynamiteWeaponBasic);
            }

            Notify<UpdatePlayerHUD>(new HUDTypeEventContext(this, HudToShow));
        }
    }

    /// <summary>
    /// Re-equips the profile's primary and explosive weapons on the current player, skipping tags
    /// that match no weapon; skills, ownership and HUD are left as they are.
    /// </summary>
    public void SetLevelStartStats()
    {
        WeaponBase Weapon = UnlockableManager.Instance.GetWeaponByTag(CurrentProfile.CurrentWeapon);
        if (Weapon != null)
        {
            Player.WeaponControls.PickPrimaryWeapon(Weapon as ColtWeapon);
        }

        Weapon = UnlockableManager.Instance.GetWeaponByTag(CurrentProfile.DynamiteWeapon);
        if (Weapon != null)
        {
            Player.WeaponControls.PickExplosiveWeapon(Weapon as DynamiteWeaponBasic);
        }
    }

    /// <summary>
    /// Looks up the last loaded scene in ChapterTable ignoring case. With a stack of ["Chapter 1"]
    /// and an entry Chapter 1 -&gt; Chapter 2 the result is "Chapter 2"; an empty stack or an
    /// unlisted scene gives entry 0's successor.
    /// </summary>
    public string GetSuccessorChapter()
    {
        string Result = ChapterTable[0].SuccessorChapter;
        if (LoadedSceneStack.Count > 0)
        {
            string Current = LoadedSceneStack[LoadedSceneStack.Count - 1];
            for (int i = 0; i < ChapterTable.Length; i++)
            {
                if (String.Compare(ChapterTable[i].CurrentChapter, Current, true) == 0)
                {
                    return ChapterTable[i].SuccessorChapter;
                }
            }
        }
        return Result;
    }

    /// <summary>
    /// Applies the current LevelInfo's switches for HUD, quest tips and fighting, then requests
    /// music only when a clip is set and scenery only when there are scenery prefabs, under the
    /// "default" key.
    /// </summary>
    public void SetupScene()
    {
        Notify<ToggleUIComponentEvent>(new ToggleEventContext(this, InfoAboutCurrentLevel.HudEnabled, (int)GUIControl.UIComponentTypes.HUD));
        Notify<ToggleUIComponentEvent>(new ToggleEventContext(this, InfoAboutCurrentLevel.QuestTipsEnabled, (int)GUIControl.UIComponentTypes.QuestTip));
        Notify<QuestTipToggleVisibilityEvent>(new ToggleEventContext(this, InfoAboutCurrentLevel.QuestTipsEnabled));
        Notify<ToggleFightingEvent>(new ToggleEventContext(this, InfoAboutCurrentLevel.FightingEnabled));

        if (InfoAboutCurrentLevel.MusicClip != null)
        {
            Notify<SetLevelMusicEvent>(new MusicEventContext(this, InfoAboutCurrentLevel.MusicClip));
        }
        if (InfoAboutCurrentLevel.SceneryPrefabs.Length > 0)
        {
            Notify<InstantiateSceneryObjectsEvent>(new SceneryEventContext(this, InfoAboutCurrentLevel, "default"));
        }
    }

    /// <summary>
    /// UnloadFinished callback for loads that keep the player. An empty SceneName starts no load,
    /// but LoadingFinished is still set to LevelLoaded.
    /// </summary>
    public void LevelsUnloaded(EventContextBase context)
    {
        LoadingEventContext Context = (context as LoadingEventContext);

        if (Context.SceneName != string.Empty)
        {
            Debug.Log("Setting write block.");
            // The write block is raised before the async load starts; LevelLoaded lowers it when
            // no level data is applied.
            DataPersistanceManager.Instance.LoadWriteBlock = true;
            Context.LoadingOpperation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(Context.SceneName, UnityEngine.SceneManagement.LoadSceneMode.Additive);
            CurrentProfile.CurrentChapterName = Context.SceneName;
        }
        Context.LoadingFinished = LevelLoaded;
    }

    /// <summary>
    /// Same as LevelsUnloaded except that the old player is dropped as a camera target and
    /// destroyed, and a new one is spawned at the parking spot before the scene starts loading.
    /// </summary>
    public void OnLevelUnloadRespawnPlayer(EventContextBase context)
    {
        if (Player != null)
        {
            Notify<CameraRemoveTargetEvent>(
                new CameraTargetEventContext(this,
                                             Player.transform,
                                             ProCamera2DController.CameraMode.FocusFixed,
                                             1.0f,
                                             false));
            Destroy(Player.gameObject);
        }
        GameObject NewPlayer = Instantiate(PlayerPrefab.gameObject, TransitionPosition, Quaternion.identity);
        Player = NewPlayer.GetComponent<PlayerSystemHub>();

        Notify<CameraAddTargetEvent>(
            new CameraTargetEventContext(this,
                                         NewPlayer.transform,
                                         ProCamera2DController.CameraMode.FocusFixed,
                                         1.0f,
                                         false));

        LoadingEventContext Context = context as LoadingEventContext;
        if (Context.SceneName != string.Empty)
        {
            Debug.Log("Setting write block.");
            DataPersistanceManager.Instance.LoadWriteBlock = true;
            Context.LoadingOpperation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(Context.SceneName, UnityEngine.SceneManagement.LoadSceneMode.Additive);
            CurrentProfile.CurrentChapterName = Context.SceneName;
        }
        Context.LoadingFinished = LevelLoaded;
    }


    /// <summary>
    /// Applies saved level data when requested, ends the Loading guard and informs the persistence
    /// manager, then hands the same context to WaitForFadeAfterLoad for the fade and completion
    /// events.
    /// </summary>
    public void LevelLoaded(EventContextBase context)
    {
        LoadingEventContext Context = context as LoadingEventContext;
        Debug.Log("Level loaded.");
        if (Context.LoadLevelData)
        {
            DataPersistanceManager.Instance.LoadLevelData(CurrentProfile);
        }
        else
        {
            Debug.Log("Releasing write block.");
            DataPersistanceManager.Instance.LoadWriteBlock = false;
        }
        Loading = false;
        DataPersistanceManager.Instance.OnLoadedLevel();
        
        // Show the fade (it is black so we can show the checkpoint info on the screen)
        StartCoroutine(WaitForFadeAfterLoad(context as LoadingEventContext));
    }

    /// <summary>
    /// Entry checkpoint defaults: full health, half of the maximum blood, one less than the
    /// explosive weapon's MaxAmmo (3 gives 2) or -1 without one, and one potion when DefaultPotion
    /// is set. EntryCheckPoint and Player must be non-null.
    /// </summary>
    public void ResetDefaultCheckpoint()
    {
        LevelCheckpointSystemHub Checkpoint = InfoAboutCurrentLevel.EntryCheckPoint;
        Checkpoint.CurrentPlayerHP = Player.PlayerHealth.maxHealth;
        Checkpoint.ChildRespawnPoint.CurrentCondition.CurrentHP = Player.PlayerHealth.maxHealth;
        Checkpoint.ChildRespawnPoint.CurrentCondition.CurrentBlood = Player.BloodManager.MaxBlood / 2;
        Checkpoint.ChildRespawnPoint.CurrentCondition.CurrentDynamiteCount = Player.WeaponControls.ExplosiveWeapon != null ? Player.WeaponControls.ExplosiveWeapon.MaxAmmo - 1: -1;
        Checkpoint.ChildRespawnPoint.CurrentCondition.CurrentPotionCount = InfoAboutCurrentLevel.DefaultPotion ? 1 : 0;
    }

    /// <summary>
    /// Destroys level-serialized objects that live in scenes on the stack. It runs before the stack
    /// is cleared, so it hits only the scenes about to unload, and objects in other scenes stay.
    /// </summary>
    public void DestroyUnloadedSerializableObjects()
    {
        List<ISerializeLevelObject> SerSceneObjects = Utilities.FindObjectsOfIType<ISerializeLevelObject>();
        for (int i = 0; i < SerSceneObjects.Count; i++)
        {
            Component Object = SerSceneObjects[i] as Component;
            if (Object != null)
            {
                if (LoadedSceneStack.Contains(Object.gameObject.scene.name))
                    Destroy(Object.gameObject);
            }
        }
    }

    private IEnumerator DelayRequestedRespawn()
    {
        FadingEventContext FadeContext = new FadingEventContext(this, false);
        FadeContext.Faded = false;
        Notify<FadeOutRequestEvent>(FadeContext);

        while (!FadeContext.Faded)
            yield return new WaitForFixedUpdate();

        Notify<RespawnStartsEvent>(new RespawnEventContext(this, CurrentRespawnPoint, true));
        RespawnOnCheckpoint = false;
    }

    /// <summary>
    /// Waits until the fade handler marks the context faded, sends LoadingFinishedEvent, waits one
    /// frame, then raises LevelLoadingCompleteEvent with the load's context, which OnLevelLoaded
    /// handles.
    /// </summary>
    private IEnumerator WaitForFadeAfterLoad(LoadingEventContext context)
    {
        FadingEventContext FadeContext = new FadingEventContext(this, true);
        Notify<FadeOutRequestEvent>(FadeContext);

        while (!FadeContext.Faded)
            yield return new WaitForFixedUpdate();

        Notify<LoadingFinishedEvent>(new EventContextBase(this));

        // Just one more update to let the Helper
        // trigger anything on the OnLevelLoaded event
        yield return null;
        Notify<LevelLoadingCompleteEvent>(context);
    }

    /// <summary>
    /// Resolves a death to a respawn point. A small death respawns after RespawnDelay; any other
    /// death shows the defeat screen instead.
    /// </summary>
    private IEnumerator RespawnAtCurrentlyActiveRespawnPoint(int healthChange, bool smallDeath)
    {
        if (smallDeath)
        {
            // Small death: store -(healthChange+1) as the respawn HP. The change that killed the
            // player is negative, so a kill that takes the last 3 hit points (-3) gives 2; a
            // change of zero or more gives a value at or below zero and forces the checkpoint
            // branch below.
            CurrentRespawnPoint.CurrentCondition.CurrentHP = -healthChange - 1;
        }
        // The checkpoint is used after a full death, when the small-death HP worked out to zero or
        // less, or when a checkpoint respawn was requested; its child point then takes the
        // checkpoint's stored HP.
        if (!smallDeath || CurrentRespawnPoint.CurrentCondition.CurrentHP <= 0 || RespawnOnCheckpoint)
        {
            CurrentRespawnPoint = CurrentCheckpoint.ChildRespawnPoint;
            CurrentRespawnPoint.CurrentCondition.CurrentHP = CurrentCheckpoint.CurrentPlayerHP;
            RespawnOnCheckpoint = true;
        }

        if (smallDeath)
        {
            yield return Timeline.WaitForSeconds(RespawnDelay);
            Notify<RespawnStartsEvent>(new RespawnEventContext(this, CurrentRespawnPoint, RespawnOnCheckpoint));
            // The flag is consumed only after the respawn event, so on the defeat path it stays
            // set until a later respawn clears it.
            RespawnOnCheckpoint = false;
        }
        else
        {
        	Notify<ShowDefeatScreenEvent>(new EventContextBase(this));
        }
    }

    /// <summary>
    /// Respawns at the current point after RespawnDelay and consumes the checkpoint flag like the
    /// small-death path.
    /// </summary>
    public IEnumerator DelayedRespawn()
    {
        yield return Timeline.WaitForSeconds(RespawnDelay);
        Notify<RespawnStartsEvent>(new RespawnEventContext(this, CurrentRespawnPoint, RespawnOnCheckpoint));
        RespawnOnCheckpoint = false;
    }

    /// <summary>
    /// Unloads every stacked scene behind a fade. Listeners and the timer stop first, then the
    /// fade-out must finish before the player is parked. Objects in stacked scenes are destroyed,
    /// and after a two-second wait the scenes are unloaded. The fade-in request and
    /// LevelLoadingStartEvent then carry the unload operations on the new LoadingContext.
    /// </summary>
    public IEnumerator UnloadStackedScenes(bool continuedLoad)
    {
        Notify<UnregisterAllEvent>(new EventContextBase(this));
        Notify<TimerStopEvent>(new EventContextBase(this));
        FadingEventContext FadeContext = new FadingEventContext(this, true);
        Notify<FadeOutRequestEvent>(FadeContext);
        // Created before the first yield so callers that started this coroutine can fill it in
        // right after StartCoroutine returns.
        LoadingContext = new LoadingEventContext(this, continuedLoad);
        while (!FadeContext.Faded)
        {
            yield return new WaitForFixedUpdate();
        }
        if (Player != null)
            Player.transform.position = TransitionPosition;
        
        
        // Sized from the stack before it is cleared; with no stacked scenes the array is empty and
        // no unloads or waits happen.
        AsyncOperation[] unloads = new AsyncOperation[LoadedSceneStack.Count];
     
        DestroyUnloadedSerializableObjects();

        if (LoadedSceneStack.Count > 0)
        {
            Notify<FixCameraBoundaries>(new EventContextBase(this));
            // This wait uses Unity's scaled game time, while respawn delays go through
            // Timeline.WaitForSeconds.
            yield return new WaitForSeconds(2.0f);
            for (int i = 0; i < unloads.Length; i++)
            {
                unloads[i] = UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(LoadedSceneStack[i]);
            }
            LoadedSceneStack.Clear();
            Notify<ClearAllSceneriesEvent>(new EventContextBase(this));
        }

		FadeContext = new FadingEventContext(this, true);
        Notify<FadeInRequestEvent>(FadeContext);

        LoadingContext.UnloadingOperations = unloads;
        Notify<LevelLoadingStartEvent>(LoadingContext);
    }

    /// <summary>
    /// Menu exit: like UnloadStackedScenes, but it also drops the player from the camera and
    /// destroys it, so Player must be set by then. It polls each physics step until every unload
    /// reports isDone, then announces the level start and main menu and fades in.
    /// </summary>
    public IEnumerator UnloadStackedScenesOnExitToMenu()
    {
        Notify<UnregisterAllEvent>(new EventContextBase(this));
        Notify<TimerStopEvent>(new EventContextBase(this));
        FadingEventContext FadeContext = new FadingEventContext(this, true);
        Notify<FadeOutRequestEvent>(FadeContext);
        while (!FadeContext.Faded)
        {
            yield return new WaitForFixedUpdate();
        }
        if (Player != null)
            Player.transform.position = TransitionPosition;


        AsyncOperation[] unloads = new AsyncOperation[LoadedSceneStack.Count];

        Notify<CameraRemoveTargetEvent>(
           new CameraTargetEventContext(this,
                                        Player.transform,
                                        ProCamera2DController.CameraMode.FocusFixed,
                                        1.0f,
                                        false));
        DestroyUnloadedSerializableObjects();
        if (LoadedSceneStack.Count > 0)
        {
            Notify<FixCameraBoundaries>(new EventContextBase(this));
            yield return new WaitForSeconds(2.0f);
            for (int i = 0; i < unloads.Length; i++)
            {
                unloads[i] = UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(LoadedSceneStack[i]);
            }
            LoadedSceneStack.Clear();
            Notify<ClearAllSceneriesEvent>(new EventContextBase(this));
        }
        Destroy(Player.gameObject);
        bool unloaded = false;
        while (!unloaded)
        {
            yield return new WaitForFixedUpdate();
            bool done = true;
            for (int i = 0; i < unloads.Length; i++)
            {
                // The first unfinished operation ends the check for this step.
                done &= unloads[i].isDone;
                if (!done)
                    break;
            }
            unloaded = done;
        }

        // The true flag matches the start raised when no level was open at launch.
        Notify<LevelStartsEvent>(new LevelStartsContext(this, true));

        Notify<MainMenuInto>(new EventContextBase(this));


        FadeContext = new FadingEventContext(this, true);
        Notify<FadeInRequestEvent>(FadeContext);
    }

    /// <summary>
    /// The wait goes through Timeline rather than Unity's WaitForSeconds. Application.Quit has no
    /// effect in the editor, which the log line reflects.
    /// </summary>
    public IEnumerator QuitGame(float delaySeconds)
    {
        yield return Timeline.WaitForSeconds(delaySeconds);
        Debug.Log("QuitGame (only visible in build)");
        Application.Quit();
    }

    /// <summary>
    /// One second after Start, a launch with no LevelInfo only announces the level start and, if a
    /// camera with transitions exists, plays the enter transition. A launch inside a level adopts
    /// that scene as the current chapter and pushes it on the stack so later unloads include it. It
    /// then spawns the player at the entry checkpoint and applies the profile to it.
    /// </summary>
    private IEnumerator GameStartDelayLevelNotification()
    {
        yield return new WaitForSeconds(1.0f);
        bool proCameraLoaded = FindObjectOfType<ProCamera2D>() != null;
        if (InfoAboutCurrentLevel == null)
        {
            Notify<LevelStartsEvent>(new LevelStartsContext(this, true));

            if (proCameraLoaded && ProCamera2DTransitionsFX.Instance != null)
            {
                 ProCamera2DTransitionsFX.Instance.TransitionEnter();
            }
        }
        else
        {
            CurrentProfile.CurrentChapterName = InfoAboutCurrentLevel.gameObject.scene.name;
            LoadedSceneStack.Add(CurrentProfile.CurrentChapterName);

            GameObject NewPlayer = Instantiate(PlayerPrefab.gameObject, InfoAboutCurrentLevel.EntryCheckPoint.transform.position, Quaternion.identity);
            Player = NewPlayer.GetComponent<PlayerSystemHub>();
            Notify<SetProfileDataEvent>(new RequestProfileEventContext(this, -1) { Profile = CurrentProfile });

            Notify<LevelStartsEvent>(new LevelStartsContext(this, false));

            Player.transform.position = InfoAboutCurrentLevel.EntryCheckPoint.transform.position;
            ProCamera2D.Instance.transform.position = new Vector3(InfoAboutCurrentLevel.EntryCheckPoint.transform.position.x,
                                                                  InfoAboutCurrentLevel.EntryCheckPoint.transform.position.y,
                                                                  -20);

            DataPersistanceManager.Instance.LoadLocalizedDialogues(InfoAboutCurrentLevel.SceneTag);
            DataPersistanceManager.Instance.LoadLocalizedSubtitles(InfoAboutCurrentLevel.SceneTag);

            CameraTargetEventContext CameraTarget = new CameraTargetEventContext(this, Player.transform, ProCamera2DController.CameraMode.FocusFixed, 1.0f, false);
            Notify<CameraAddTargetEvent>(CameraTarget);
            SetupScene();
            UpdateDataByProfile(CurrentProfile);
            DataPersistanceManager.Instance.OnLoadedLevel();

            // The handler is subscribed before the notify request so an arrival reported right
            // away is not missed.
            Subscribe<CameraReachedTargetEvent>(OnCameraTargetReached);
            Notify<NotifyOnReachingTargetEvent>(CameraTarget);
        }
    }

    /// <summary>
    /// Serializable so the chapter table can be edited in the inspector.
    /// </summary>
    [Serializable]
    public class SceneSuccessor
    {
        public string CurrentChapter;
        public string SuccessorChapter;
    }
}
