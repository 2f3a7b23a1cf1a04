/*
 * Level settings component that answers RequestLevelInfoEvent by placing itself in the request
 * context and turns the Sections object on or off on ToggleSectionsEvent. It also holds the score,
 * clamping negative values to zero, along with scene, scenery, music and feature flags.
 */
using GALDEVIO;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class LevelInfo : MyBehaviour, ISerializationCallbackReceiver
{
    public const int FIRST_DRIFTWOOD_CHAPTER_ID = 111;
    public int SceneTag = 1;
    public bool LaunchPreLevelScr = true;
    public bool DefaultPotion = true;
    public string SceneName;
    int currentScore;
    public int lastCheckpointScore = 0;
    public bool QuestTipsEnabled = false;
    public bool HudEnabled = false;
    public bool FightingEnabled = false;

    [HideInInspector] public LevelCheckpointSystemHub EntryCheckPoint;

    public GameObject Sections;
    
    public SceneryManager.SceneryInfo[] SceneryPrefabs;

    public AudioClip MusicClip;
    public int LevelStage = 0;

    public int CurrentScore
    {
        get
        {
            return currentScore;
        }
        set
        {
            // Setting -5 stores 0.
            currentScore = value >= 0 ? value : 0;
        }
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<RequestLevelInfoEvent>(OnLevelInfoRequest);
        Subscribe<ToggleSectionsEvent>(OnSectionToggle);
    }

    private void OnSectionToggle(EventContextBase context)
    {
        ToggleEventContext toggle = context as ToggleEventContext;
        // A missing Sections object is logged instead of toggled.
        if(Sections != null)
        {
            Sections.SetActive(toggle.Toggle);
        }
        else
        {
            Debug.Log("Sections is missing.");
        }
    }

    private void OnLevelInfoRequest(EventContextBase context)
    {
        RequestLevelInfoEventContext info = context as RequestLevelInfoEventContext;
        // The requester reads Info back from its own context after the notification.
        info.Info = this;
    }

    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
    }
}
