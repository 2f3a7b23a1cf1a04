/*
 * Saves and loads player progress with the ES2 file API: one keyed profile file per profile, and
 * one unkeyed, order-dependent level file per chapter and profile. While LoadWriteBlock is true,
 * profile saves, level saves and level clears are handed to coroutines that poll each frame and
 * then call the original method again. LoadLevelData releases that block when it returns. The
 * level file is read in exactly the order SaveLevelData writes it. Records whose tag has no object
 * in the scene are skipped by their type code through SolveReadSkipping. The class also pushes
 * localized subtitles and dialogue text to scene objects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GALDEVIO.Audio;
using GALDEVIO.Localization;

public class DataPersistanceManager : SystemHubBase {
    /// <summary>
    /// Written first in each level file; LoadLevelData reads the potion count only when the stored
    /// version is 2 or more.
    /// </summary>
    public const int Version = 2;

    private static DataPersistanceManager singleton;
    /// <summary>
    /// Assigning a different instance destroys the previous one's GameObject, so only the latest
    /// manager to run Start survives.
    /// </summary>
    public static DataPersistanceManager Instance { get { return singleton; } set {
            if (singleton != null && singleton != value)
                Destroy(singleton.gameObject);
            singleton = value; } }

    public override void Start()
    {
        base.Start();
        Instance = this;
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
    }

    /// <summary>
    /// While true, saves and clears are postponed to coroutines; LoadLevelData sets it back to
    /// false once loading ends.
    /// </summary>
    public bool LoadWriteBlock = false;
    /// <summary>
    /// Holds the pending delayed profile save so a newer request can stop it; the coroutine resets
    /// it to null after saving.
    /// </summary>
    private Coroutine ProfileCoroutine = null;
    /// <summary>
    /// Shared by delayed level saves and level clears, so a new request of either kind stops
    /// whichever one is pending.
    /// </summary>
    private Coroutine LevelCoroutine = null;

    public List<SerializationDataBase> LevelObjectsData;

    public void SaveProfileData(PlayerProfileScript profile)
    {
        if(LoadWriteBlock)
        {
            // A newer profile save replaces any pending one, so only the latest request is written
            // once the block lifts.
            if (ProfileCoroutine != null)
            {
                StopCoroutine(ProfileCoroutine);
            }
            ProfileCoroutine = StartCoroutine(DelayProfileSave(profile));
            return;
        }

        Debug.Log("Saving data for profile " + profile.ProfileID);
        // The file is named Profile plus ProfileID plus .bws; PopulateProfiles opens the same name
        // and reads back the same keys.
        ES2Writer writer = ES2Writer.Create("Profile" + profile.ProfileID + ".bws");

        writer.Write(profile.CurrentChapterName, "chapter");
        writer.Write(profile.CheckpointTag, "checkpoint_tag");
        writer.Write(profile.OverallPlaytime, "time_sum");
        writer.Write((int)profile.SelectedPath, "selected_path");
        writer.Write(profile.AquiredSkillPoints, "unassigned_stars");
        writer.Write(profile.CurrentWeapon, "primary_weapon");
        writer.Write(profile.DynamiteWeapon, "dynamite_weapon");
        writer.Write(profile.LevelStage, "level_stage");
        writer.Write(profile.MoneyAmount, "money_earned");

        SaveSkillData(writer, profile);

        // Each weapon flag is stored under the weapon's own key, so loading restores only keys
        // still present in WeaponsOwned.
        foreach (KeyValuePair<string, bool> pair in profile.WeaponsOwned)
        {
            writer.Write(pair.Value, pair.Key);
        }

        // The count is stored so loading knows how many tag_global_ entries to read, starting at
        // index 0.
        writer.Write(profile.Tags.Count, "tag_count");
        for (int i = 0; i < profile.Tags.Count; i++)
        {
            writer.Write(profile.Tags[i], "tag_global_" + i);
        }

        // Lock flags are keyed by each chapter's ObjectTag; PopulateProfiles looks them up by the
        // names in CHAPTER_TAGS, so only tags in that list come back.
        for (int i = 0; i < profile.UnlockedChapters.Count; i++)
        {
            writer.Write(profile.UnlockedChapters[i].Locked, profile.UnlockedChapters[i].ObjectTag);
        }

        foreach (KeyValuePair<string, PlayerProfileScript.ChapterInfo> pair in profile.ChapterEncounters)
        {
            for (int i = 0; i < pair.Value.Encounters.Length; i++)
            {
                // NPC encounters are not written; the loader checks IsNPC and the presence of the
                // name key before reading.
                if (!pair.Value.Encounters[i].IsNPC)
                {
                    writer.Write(pair.Value.Encounters[i].Name, pair.Key + "_name_" + i);
                    writer.Write(pair.Value.Encounters[i].TopScore, pair.Key + "_score_" + i);
                    writer.Write(pair.Value.Encounters[i].DropCount, pair.Key + "_drops_" + i);
                }
            }
        }

        writer.Save();
        writer.Dispose();
    }

    /// <summary>
    /// Bundles what SaveLevelData writes: the checkpoint whose player values are stored, and the
    /// objects, which are serialized in list order.
    /// </summary>
    public class LevelSaveData
    {
        public List<SerializationDataBase> LevelObjects;
        public LevelCheckpointSystemHub Checkpoint;
    }

    public void SaveLevelData(PlayerProfileScript profile, LevelSaveData data)
    {
        // With no chapter name there is no level file name to build, so the save is dropped
        // instead of deferred.
        if (profile.CurrentChapterName == string.Empty)
        {
            return;
        }

        if (LoadWriteBlock)
        {
            if (LevelCoroutine != null)
            {
                StopCoroutine(LevelCoroutine);
            }
            LevelCoroutine = StartCoroutine(DelayLevelSave(profile, data));
            return;
        }

        Debug.Log("Saving data of level "+ profile.CurrentChapterName + " of profile "+ profile.ProfileID);
        // Named chapter plus _profile plus ProfileID plus .dbq; values are written without keys,
        // so LoadLevelData must read them in exactly this order.
        ES2Writer writer = ES2Writer.Create(profile.CurrentChapterName + "_profile" + profile.ProfileID + ".dbq");

        writer.Write(DataPersistanceManager.Version);
        // HP comes from the checkpoint itself, while blood, dynamite and potions come from its
        // respawn point's condition.
        writer.Write(data.Checkpoint.CurrentPlayerHP);
        writer.Write(data.Checkpoint.ChildRespawnPoint.CurrentCondition.CurrentBlood);
        writer.Write(data.Checkpoint.ChildRespawnPoint.CurrentCondition.CurrentDynamiteCount);
        // LoadLevelData reads this value only from files whose version is 2 or higher, and
        // otherwise sets the potion count to 1.
        writer.Write(data.Checkpoint.ChildRespawnPoint.CurrentCondition.CurrentPotionCount);

        // The object count comes before the records so the loader knows how many to read; each
        // object writes its own record through Serialize.
        writer.Write(data.LevelObjects.Count);
        for (int i = 0; i < data.LevelObjects.Count; i++)
        {
            data.LevelObjects[i].Serialize(writer);
        }
        writer.Save(false);

        Debug.Log("Save Complete - found " + data.LevelObjects.Count + " objects in scene");
        writer.Dispose();
    }

    public void ClearLevelData(PlayerProfileScript profile, string levelName)
    {
        // Both the profile's current chapter and the given level name must be non-empty before
        // anything is deleted or deferred.
        if(profile.CurrentChapterName == string.Empty || string.IsNullOrEmpty(levelName))
        {
            return;
        }
        if(LoadWriteBlock)
        {
            if (LevelCoroutine != null)
            {
                StopCoroutine(LevelCoroutine);
            }
            LevelCoroutine = StartCoroutine(DelayLevelClear(profile, levelName));
            return;
        }

        // The file name is built from levelName, not from the profile's current chapter, so any
        // chapter's level file can be cleared.
        string filename = levelName + "_profile" + profile.ProfileID + ".dbq";

        if (ES2.Exists(filename))
        {
            ES2.Delete(filename);
        }
    }

    public void PopulateProfiles()
    {
        // Exactly three profiles are loaded, so AllProfiles must hold at least three entries.
        for (int profileIndex = 0; profileIndex < 3; profileIndex++)
        {
            PlayerProfileScript profile = GameControl.Instance.AllProfiles[profileIndex];

            string fileName = "Profile" + profile.ProfileID + ".bws";
            if (ES2.Exists(fileName))
            {
                ES2Reader reader = ES2Reader.Create("Profile" + profile.ProfileID + ".bws");
                {
                    profile.CurrentChapterName = reader.Read<string>("chapter");
                    profile.CheckpointTag = reader.Read<string>("checkpoint_tag");
                    profile.OverallPlaytime = reader.Read<float>("time_sum");

                    profile.SelectedPath = (SkillControl.SkillPath)reader.Read<int>("selected_path");
                    profile.AquiredSkillPoints = reader.Read<int>("unassigned_stars");


                    profile.CurrentWeapon = reader.Read<string>("primary_weapon");
                    // dynamite_weapon and money_earned are guarded by TagExists, so files without
                    // them keep the profile's current values; keys such as chapter and level_stage
                    // are read without a check.
                    if(reader.TagExists("dynamite_weapon"))
                        profile.DynamiteWeapon = reader.Read<string>("dynamite_weapon");

                    if (reader.TagExists("money_earned"))
                        profile.MoneyAmount = reader.Read<int>("money_earned");

                    profile.LevelStage = reader.Read<int>("level_stage");

                    LoadSkillData(reader, profile);

                    // Keys are copied to a list first because writing to a Dictionary while
                    // enumerating its Keys makes the enumerator throw.
                    List<string> keys = new List<string>(profile.WeaponsOwned.Keys);
                    for(int i = 0; i < keys.Count; i++)
                    {
                        if(reader.TagExists(keys[i]))
                            profile.WeaponsOwned[keys[i]] = reader.Read<bool>(keys[i]);
                    }

                    int tagCount = reader.Read<int>("tag_count");
                    for (int i = 0; i < tagCount; i++)
                    {
                        var tag = reader.Read<string>("tag_global_" + i);
                        profile.AddTag(tag);
                    }

                    // Only chapters named in CHAPTER_TAGS are restored, and a stored flag with no
                    // lock returned by GetChapterLock is ignored.
                    for (int i = 0; i < PlayerProfileScript.CHAPTER_TAGS.Length; i++)
                    {
                        if (reader.TagExists(PlayerProfileScript.CHAPTER_TAGS[i]))
                        {
                            bool locked = reader.Read<bool>(PlayerProfileScript.CHAPTER_TAGS[i]);
                            var pair = profile.GetChapterLock(PlayerProfileScript.CHAPTER_TAGS[i]);
                            if (pair != null)
                            {
                                pair.Locked = locked;
                            }

                        }
                    }

                    foreach (KeyValuePair<string, PlayerProfileScript.ChapterInfo> pair in profile.ChapterEncounters)
                    {
                        for(int i = 0; i < pair.Value.Encounters.Length; i++)
                        {
                            string nameTag = pair.Key + "_name_" + i;
                            // Checking the name key first leaves encounters that are missing from
                            // the file at their current values; score and drops are then read
                            // without a check.
                            if (!pair.Value.Encounters[i].IsNPC && reader.TagExists(nameTag))
                            {
                                pair.Value.Encounters[i].Name = reader.Read<string>(nameTag);
                                pair.Value.Encounters[i].TopScore = reader.Read<int>(pair.Key + "_score_" + i);
                                pair.Value.Encounters[i].DropCount = reader.Read<int>(pair.Key + "_drops_" + i);
                            }
                        }
                    }

                    profile.SetNPCLife();

                    profile.UpdateCollectibles();
                }
                reader.Dispose();
            }
            else
            {
                // With no save file the chapter name is emptied, which SaveLevelData and
                // LoadLevelData treat as having no level to save or load.
                profile.CurrentChapterName = string.Empty;
            }


            // Runs for each of the three profiles, whether or not its file existed.
            profile.FixWeaponTags();
        }
    }

    public void LoadLevelData(PlayerProfileScript profile)
    {
        // With no chapter there is no level file, so the block is released and the method returns;
        // unlike the missing-file path below, UpdateDataByProfile is not called.
        if(profile.CurrentChapterName == string.Empty)
        {
            Debug.Log("Current Chapter Name is empty?");
            Debug.Log("Release write block");
            LoadWriteBlock = false;
            return;
        }
        string fileName = profile.CurrentChapterName + "_profile" + profile.ProfileID + ".dbq";

        if (!ES2.Exists(fileName))
        {
            Debug.Log("Release write block");
            LoadWriteBlock = false;

            GameControl.Instance.UpdateDataByProfile(profile);
            return;
        }

        // Maps serialization tags to the scene objects that load them; records whose tag is absent
        // are skipped.
        Dictionary<string, ISerializeLevelObject> dict = Utilities.GetSerializationObjects<ISerializeLevelObject>();

        LevelCheckpointSystemHub[] hubs = FindObjectsOfType<LevelCheckpointSystemHub>();
        // The checkpoint is cleared first, then set to the hub whose CheckpointTag equals the
        // profile's; if none matches, the level's entry checkpoint is used and receives the loaded
        // values.
        GameControl.Instance.SetCheckPoint(null);
        LevelCheckpointSystemHub temp = null;
        for (int i = 0; i < hubs.Length; i++)
        {
            if (string.Compare(hubs[i].CheckpointTag, profile.CheckpointTag) == 0)
            {
                GameControl.Instance.SetCheckPoint(hubs[i]);
                temp = hubs[i];
                break;
            }
        }
        if (temp == null)
        {
            GameControl.Instance.SetCheckPoint(GameControl.Instance.InfoAboutCurrentLevel.EntryCheckPoint);
            temp = GameControl.Instance.InfoAboutCurrentLevel.EntryCheckPoint;
        }

        ES2Reader reader = ES2Reader.Create(fileName);
        try
        {

        // The version is read before anything else and passed to every skip routine.
        int version = reader.Read<int>();

        temp.CurrentPlayerHP = reader.Read<int>();
        // The loaded HP is also copied into the respawn point's condition, so both hold the same
        // value.
        temp.ChildRespawnPoint.CurrentCondition.CurrentHP = temp.CurrentPlayerHP;
        temp.ChildRespawnPoint.CurrentCondition.CurrentBlood = reader.Read<int>();
        temp.ChildRespawnPoint.CurrentCondition.CurrentDynamiteCount = reader.Read<int>();

        // A version 1 file has no potion value, so reading one there would consume the object
        // count instead; the count of potions is set to 1.
        if (version >= 2)
            temp.ChildRespawnPoint.CurrentCondition.CurrentPotionCount = reader.Read<int>();
        else
            temp.ChildRespawnPoint.CurrentCondition.CurrentPotionCount = 1;

        int count = reader.Read<int>();
        for (int i = 0; i < count; i++)
        {
            // A failing record ends the loop with break, because the reader's position is unknown
            // after it and later records cannot be found; objects already loaded keep their data.
            try
            {
                string tag = reader.Read<string>();
                int enumType = reader.Read<int>();

                // Tag and type code come before the body, so an unmatched object's body can still
                // be skipped by its type code, which keeps the reader on the next record.
                if (!dict.ContainsKey(tag))
                {
                    Debug.Log("Serialized object with tag '" + tag + "' was not found. Trying to solve it.");
                    SolveReadSkipping(reader, enumType, version);
                }
                else
                {
                    ISerializeLevelObject ls = dict[tag];
                    ls.LoadSerializedData(reader);
                }
            }
            catch(System.Exception e)
            {
                Debug.Log("Some objects weren't serialized properly. " + e.ToString());
                break;
            }
        }

        }
        catch (System.Exception ex)
        {
            Debug.Log("Level data could not be read. " + ex.ToString());
        }

        reader.Dispose();

        GameControl.Instance.UpdateDataByProfile(profile);
        Debug.Log("Releasing write block.");
        LoadWriteBlock = false;
    }

    /// <summary>
    /// Subtitles are always loaded in ENGLISH_GB for the given chapter and sent as
    /// OnChapterSubtitlesLoadedEvent; speech bubble text goes to the first SpeechBubblesManager
    /// found, so one is expected in the scene.
    /// </summary>
    public void LoadLocalizedSubtitles(int chapterID)
    {
        var textsLoader = new LocalizationTextsLoader();
        var subtitlesResources = textsLoader.GetSubtitlesTextResources(AvailableLanguages.ENGLISH_GB, chapterID);
        this.Notify<OnChapterSubtitlesLoadedEvent>(new OnChapterSubtitlesLoadedEventContext(this, subtitlesResources));
        FindObjectOfType<GALDEVIO.UI.SpeechBubblesManager>().CurrentChapterBubbles = textsLoader.GetSpeechBubblesModel(AvailableLanguages.ENGLISH_GB, chapterID);
    }

    public void LoadLocalizedDialogues(int chapter)
    {
        // Each DialogueSystemHub gets its lines by looking up its DialogueTag in the chapter's
        // models; audio is attached only when the audio loader has an entry for that dialogue ID,
        // otherwise the lines are kept and a warning is logged.
        var dialogueDataHubs = FindObjectsOfType<DialogueSystemHub>();

        var textsLoader = new LocalizationTextsLoader();
        var dialoguesModels = textsLoader.GetChapterDialoguesModel(AvailableLanguages.ENGLISH_GB, chapter);

        var audioLoader = new AudioLoader();
        var chapterDialoguesAudio = audioLoader.LoadChapterDialoguesAudio(chapter);

        for (int i = 0; i < dialogueDataHubs.Length; i++)
        {
            var dialogueID = dialoguesModels.GetDialogueID(dialogueDataHubs[i].Dialogue.DialogueTag);
            var textModel = dialoguesModels.ChapterDialogues[dialogueID];

            dialogueDataHubs[i].Dialogue.Lines = textModel.DialogueReplicas;

            if (chapterDialoguesAudio.ContainsKey(dialogueID))
            {
                dialogueDataHubs[i].Dialogue.AddLineAudios(chapterDialoguesAudio[dialogueID]);
            }
            else
            {
                Debug.LogWarning(string.Format("Missing audio for replicas! ChapterID = {0}, Dialogue tag = {1}", chapter, dialogueDataHubs[i].Dialogue.DialogueTag));
            }
        }
    }

    public void OnLoadedLevel()
    {
        // Lets every object in the serialization lookup react once the level has loaded.
        Dictionary<string, ISerializeLevelObject> dict = Utilities.GetSerializationObjects<ISerializeLevelObject>();
        foreach (KeyValuePair<string, ISerializeLevelObject> pair in dict)
        {
            pair.Value.OnLevelLoaded();
        }
    }

    public void SaveSkillData(ES2Writer writer, PlayerProfileScript profile)
    {
        // Skill levels are written as ints under each skill's own key; each learning curve is then
        // written as a count followed by tag and level pairs indexed from 0.
        foreach (KeyValuePair<string, SkillBase.SkillLevel> pair in profile.SkillsLevel)
        {
            writer.Write((int)pair.Value, pair.Key);
        }

        writer.Write(profile.GoodLearningCurve.Count, "good_learning_count");
        for (int i = 0; i < profile.GoodLearningCurve.Count; i++)
        {
            writer.Write(profile.GoodLearningCurve[i].SkillTag, "good_tag_" + i);
            writer.Write(profile.GoodLearningCurve[i].Level, "good_lvl_" + i);
        }

        writer.Write(profile.BadLearningCurve.Count, "bad_learning_count");
        for (int i = 0; i < profile.BadLearningCurve.Count; i++)
        {
            writer.Write(profile.BadLearningCurve[i].SkillTag, "bad_tag_" + i);
            writer.Write(profile.BadLearningCurve[i].Level, "bad_lvl_" + i);
        }

        writer.Write(profile.UglyLearningCurve.Count, "ugly_learning_count");
        for (int i = 0; i < profile.UglyLearningCurve.Count; i++)
        {
            writer.Write(profile.UglyLearningCurve[i].SkillTag, "ugly_tag_" + i);
            writer.Write(profile.UglyLearningCurve[i].Level, "ugly_lvl_" + i);
        }
    }

    public void LoadSkillData(ES2Reader reader, PlayerProfileScript profile)
    {
        // Keys are copied first because the loop writes back into SkillsLevel.
        List<string> skillTags = new List<string>(profile.SkillsLevel.Keys);
        for (int i = 0; i < skillTags.Count; i++)
        {
            if(reader.TagExists(skillTags[i]))
            {
                SkillBase.SkillLevel lvl = (SkillBase.SkillLevel)reader.Read<int>(skillTags[i]);
                profile.SkillsLevel[skillTags[i]] = lvl;
            }
        }


        // A file without a curve count has that curve rebuilt from the skill levels by
        // SolveEmptyStack, which is why SkillsLevel is loaded above first. Loaded entries are
        // appended to the existing curve, which is not cleared here.
        if (reader.TagExists("good_learning_count"))
        {
            int count = reader.Read<int>("good_learning_count");
            for (int i = 0; i < count; i++)
            {
                string tag = reader.Read<string>("good_tag_" + i);
                int lvl = reader.Read<int>("good_lvl_" + i);

                profile.GoodLearningCurve.Add(new PlayerProfileScript.SkillLevelPair { SkillTag = tag, Level = lvl });
            }
        }
        else
        {
            SolveEmptyStack(SkillControl.SkillPath.Good, profile);
        }

        if (reader.TagExists("bad_learning_count"))
        {
            int count = reader.Read<int>("bad_learning_count");
            for (int i = 0; i < count; i++)
            {
                string tag = reader.Read<string>("bad_tag_" + i);
                int lvl = reader.Read<int>("bad_lvl_" + i);

                profile.BadLearningCurve.Add(new PlayerProfileScript.SkillLevelPair { SkillTag = tag, Level = lvl });
            }
        }
        else
        {
            SolveEmptyStack(SkillControl.SkillPath.Bad, profile);
        }

        if (reader.TagExists("ugly_learning_count"))
        {
            int count = reader.Read<int>("ugly_learning_count");
            for (int i = 0; i < count; i++)
            {
                string tag = reader.Read<string>("ugly_tag_" + i);
                int lvl = reader.Read<int>("ugly_lvl_" + i);

                profile.UglyLearningCurve.Add(new PlayerProfileScript.SkillLevelPair { SkillTag = tag, Level = lvl });
            }
        }
        else
        {
            SolveEmptyStack(SkillControl.SkillPath.Ugly, profile);
        }
    }

    /// <summary>
    /// Cases match each data class's TypeEnum; BattleArenaData, for example, returns 1. An unlisted
    /// code reads nothing.
    /// </summary>
    public void SolveReadSkipping(ES2Reader reader, int enumType, int version)
    {
        switch(enumType)
        {
            case 0: SerializationDataBase.SkipReading(reader, version);
                break;
            case 1: BattleArenaData.SkipReadingInherited(reader, version);
                break;
            case 2: BearTrapData.SkipReadingInherited(reader, version);
                break;
            case 3: ChestData.SkipReadingInherited(reader, version);
                break;
            case 4: CoverData.SkipReadingInherited(reader, version);
                break;
            case 5: ElevatorData.SkipReadingInherited(reader, version);
                break;
            case 6: RespawnPointData.SkipReadingInherited(reader, version);
                break;
            case 7: ShootableObjectData.SkipReadingInherited(reader, version);
                break;
            case 8: TransformData.SkipReadingInherited(reader, version);
                break;
            case 9: TransportObjectData.SkipReadingInherited(reader, version);
                break;
            case 10: TrapBasicData.SkipReadingInherited(reader, version);
                break;
            case 11: TriggerData.SkipReadingInherited(reader, version);
                break;
        }
    }

    /// <summary>
    /// Rebuilds a curve with one entry per level reached: a skill at level 3 yields pairs for
    /// levels 1, 2 and 3, with skills taken in the manager's array order. SkillsLevel must hold
    /// every skill tag in that array.
    /// </summary>
    public void SolveEmptyStack(SkillControl.SkillPath path, PlayerProfileScript profile)
    {
        SkillBase[] skillArray = null;
        List<PlayerProfileScript.SkillLevelPair> curveStack = null;
        switch(path)
        {
            case SkillControl.SkillPath.Bad:
                skillArray = SkillManager.Instance.BadSkills;
                curveStack = profile.BadLearningCurve;
                break;
            case SkillControl.SkillPath.Good:
                skillArray = SkillManager.Instance.GoodSkills;
                curveStack = profile.GoodLearningCurve;
                break;
            case SkillControl.SkillPath.Ugly:
                skillArray = SkillManager.Instance.UglySkills;
                curveStack = profile.UglyLearningCurve;
                break;
            default: return;
        }
        // Cleared first so the curve holds only the rebuilt entries.
        curveStack.Clear();

        for (int i = 0; i < skillArray.Length; i++)
        {
            SkillBase.SkillLevel lvl = profile.SkillsLevel[skillArray[i].Tag];
            for (int j = 1; j <= (int)lvl; j++)
            {
                curveStack.Add(new PlayerProfileScript.SkillLevelPair { SkillTag = skillArray[i].Tag, Level = j });
            }
        }
    }

    public IEnumerator DelayProfileSave(PlayerProfileScript profile)
    {
        Debug.Log("Saving delayed beacause of Read/Write block.");
        // Waits one frame at a time until the block lifts, then reruns the normal save, which now
        // writes directly.
        while (LoadWriteBlock)
        {
            yield return null;
        }
        SaveProfileData(profile);
        ProfileCoroutine = null;
    }

    public IEnumerator DelayLevelSave(PlayerProfileScript profile, LevelSaveData data)
    {
        Debug.Log("Delaying Level Save because of Read/Write block.");
        // Level saves also wait for a pending profile save to finish, so the profile file is
        // written first.
        while (LoadWriteBlock || ProfileCoroutine != null)
        {
            yield return null;
        }
        SaveLevelData(profile, data);
        LevelCoroutine = null;
    }

    public IEnumerator DelayLevelClear(PlayerProfileScript profile, string levelName)
    {
        // Waits for the same two conditions as a delayed level save before deleting the file.
        while (LoadWriteBlock || ProfileCoroutine != null)
        {
            yield return null;
        }
        ClearLevelData(profile, levelName);
        LevelCoroutine = null;
    }
}
