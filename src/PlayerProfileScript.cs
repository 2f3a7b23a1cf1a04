/*
 * Holds one save slot's player progress: checkpoint, playtime, skills, weapons, money, story tags,
 * chapter unlocks, and per-chapter tables of battle encounters, NPC encounters, mementos and
 * legendary gun parts. The constructor builds the chapter tables and seeds the flat Mementos and
 * LegendaryGunParts dictionaries from them, all locked. The Tags list drives the rest. AddTag and
 * RemoveTag flip matching collectible flags and call UpdateCollectibles, which re-derives each
 * chapter's lock flags from Tags. SetNPCLife turns alive and dead tags into NPC states, and
 * FixWeaponTags reconciles Tags with WeaponsOwned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class PlayerProfileScript
{
    #region Public variables
    public int ProfileID;
    public string CheckpointTag;
    public float OverallPlaytime;
    public SkillControl.SkillPath SelectedPath;
    /// <summary>
    /// Keyed by skill tag and filled by SetSkillsKeyWords, whose Add throws on a tag already
    /// present.
    /// </summary>
    public Dictionary<string, SkillBase.SkillLevel> SkillsLevel;
    public List<SkillLevelPair> GoodLearningCurve;
    public List<SkillLevelPair> BadLearningCurve;
    public List<SkillLevelPair> UglyLearningCurve;
    /// <summary>
    /// Keyed by weapon tag; filled by SetWeaponsKeyWords and kept in step with Tags by
    /// FixWeaponTags.
    /// </summary>
    public Dictionary<string, bool> WeaponsOwned;
    public string CurrentWeapon;
    public string DynamiteWeapon;
    public int AquiredSkillPoints;
    public int LevelStage;
    /// <summary>
    /// Story and pickup tags; the collectible dictionaries, the chapter lock flags and the NPC
    /// states are all derived from this list.
    /// </summary>
    public List<string> Tags;
    /// <summary>
    /// Flat view of every chapter's mementos, keyed by object tag and true once found; seeded by
    /// ClearChapterData.
    /// </summary>
    public Dictionary<string, bool> Mementos;
    public Dictionary<string, bool> LegendaryGunParts;
    public int Version;
    public int MoneyAmount;
    /// <summary>
    /// One entry per CHAPTER_TAGS name, in that order; only the first starts unlocked.
    /// </summary>
    public List<UnlockPair> UnlockedChapters;
    /// <summary>
    /// Keyed by chapter name; each value holds that chapter's encounters, gun parts and mementos.
    /// </summary>
    public Dictionary<string, ChapterInfo> ChapterEncounters;
    /// <summary>
    /// These four states are set only by SetNPCLife, from the alive and dead tags.
    /// </summary>
    public NPCStates SullivanAlive;
    public NPCStates RamirezAlive;
    public NPCStates VanessaAlive;
    public NPCStates MarshalAlive;

    /// <summary>
    /// NotEncountered means Tags holds neither an alive nor a dead tag for that NPC.
    /// </summary>
    public enum NPCStates
    {
        NotEncountered,
        Alive,
        Dead
    }
    #endregion

    /// <summary>
    /// An empty value marks the slot as unused; see EmptySlot.
    /// </summary>
    public string CurrentLevel = string.Empty;

    /// <summary>
    /// Every collection is allocated before ClearChapterData runs, because that method adds into
    /// UnlockedChapters, ChapterEncounters, Mementos and LegendaryGunParts. Only the chapter and
    /// collectible data come out populated; skills and weapons stay empty until the keyword setters
    /// run.
    /// </summary>
    public PlayerProfileScript()
    {
        SkillsLevel = new Dictionary<string, SkillBase.SkillLevel>();
        WeaponsOwned = new Dictionary<string, bool>();
        Tags = new List<string>();
        AquiredSkillPoints = 0;
        SelectedPath = SkillControl.SkillPath.Unselected;

        UnlockedChapters = new List<UnlockPair>();
        ChapterEncounters = new Dictionary<string, ChapterInfo>();
        Mementos = new Dictionary<string, bool>();
        LegendaryGunParts = new Dictionary<string, bool>();

        GoodLearningCurve = new List<SkillLevelPair>();
        BadLearningCurve = new List<SkillLevelPair>();
        UglyLearningCurve = new List<SkillLevelPair>();
        Version = 1;
        MoneyAmount = 25;
        // This call must come last, since it depends on the collections created above.
        ClearChapterData();
    }

    /// <summary>
    /// True only when the chapter name compares equal to the empty string; a null name compares as
    /// less than empty, so null counts as an occupied slot.
    /// </summary>
    public bool EmptySlot
    {
        get
        {
            return string.Compare(CurrentChapterName, string.Empty) == 0;
        }
        
    }

    /// <summary>
    /// Alias for CurrentLevel; the setter skips the assignment when the culture-aware comparison
    /// finds the two values equal.
    /// </summary>
    public string CurrentChapterName
    {
        get
        {
            return CurrentLevel;
        }
        set
        {
            //quick check to make sure its really diferent
            if (string.Compare(CurrentLevel, value) == 0)
                return;

            CurrentLevel = value;
        }
    }

    #region Collectible methods

    /// <summary>
    /// Counts mementos marked found, e.g. entries true, true, false give 2; gun parts are counted
    /// separately below.
    /// </summary>
    public int CollectiblesFound
    {
        get
        {
            int count = 0;
            foreach(var kvp in Mementos)
            {
                if (kvp.Value)
                    count++;
            }

            return count;
        }
    }

    /// <summary>
    /// Same count as above, taken over LegendaryGunParts.
    /// </summary>
    public int LegendaryGunPartsFound
    {
        get
        {
            int count = 0;
            foreach (var kvp in LegendaryGunParts)
            {
                if (kvp.Value)
                    count++;
            }

            return count;
        }
    }

    /// <summary>
    /// Rebuilds chapter unlocks, adds the per-chapter tables, then seeds the flat collectible
    /// dictionaries. ChapterEncounters, Mementos and LegendaryGunParts must be empty when it runs:
    /// only UnlockedChapters is cleared, and their Add calls throw on a key already present.
    /// </summary>
    public void ClearChapterData()
    {
        UnlockedChapters.Clear();

        for(int i=0; i< CHAPTER_TAGS.Length; i++)
        {
            UnlockedChapters.Add(new UnlockPair(CHAPTER_TAGS[i], true));
        }

        // Unlocks only the first chapter; index 0 exists because CHAPTER_TAGS is not empty.
        UnlockedChapters[0].Locked = false;
        

        // Each chapter block builds its encounter, gun part and memento arrays and adds them under
        // the chapter name. Battle entries start with score and drops at 0, and NPC entries are
        // created alive.
        EncounterInfo[] Encounters = new EncounterInfo[] { };
        UnlockPair[] Collectibles = new UnlockPair[]
        {
            new UnlockPair("CH0-bullet", true),
            new UnlockPair("CH0-poster-shorty", true),
            new UnlockPair("CH0-letter-shorty", true)
        };
        // ChapterInfo takes encounters, then gun parts, then mementos, so the collectibles array
        // here ends up in Mementos.
        ChapterEncounters.Add("Chapter 0", new ChapterInfo(Encounters, new UnlockPair[] {}, Collectibles));


        //Chapter1
        Encounters = new EncounterInfo[]
        {
            new EncounterInfo("CH1_BA_1", 0, 0),
            new EncounterInfo("CH1_BA_2", 0, 0)
        };
        Collectibles = new UnlockPair[]
        {
            new UnlockPair("CH1-dreamcatcher", true)
        };
        // Chapters with a gun part pass a one-element array; the others pass an empty one.
        ChapterEncounters.Add("Chapter 1", new ChapterInfo(Encounters, new UnlockPair[] { new UnlockPair("EldoradoPiece000", true) }, Collectibles));


        //Driftwood1
        Encounters = new EncounterInfo[] { };
        Collectibles = new UnlockPair[]
        {
            new UnlockPair("D1-poster-sullivan", true)
        };
        ChapterEncounters.Add("DriftwoodTown", new ChapterInfo(Encounters, new UnlockPair[] { }, Collectibles));


        //Chapter 2
        Encounters = new EncounterInfo[]
        {
            new EncounterInfo("CH2_BA_1", 0, 0),
            new EncounterInfo("CH2_BA_2", 0, 0),
            new EncounterInfo("CH2_BA_3", 0, 0),
            new EncounterInfo("CH2_BA_4", 0, 0),
            new EncounterInfo("CH2_BA_5", 0, 0)
        };
        Collectibles = new UnlockPair[]
        {
            new UnlockPair("CH2-sullivan-bust", true),
            new UnlockPair("CH2-letter-sullivan", true),
        };
        ChapterEncounters.Add("Chapter 2", new ChapterInfo(Encounters, new UnlockPair[] { new UnlockPair("EldoradoPiece001", true) }, Collectibles));


        // Chapter 3
        Encounters = new EncounterInfo[]
        {
            new EncounterInfo("CH3_BA_1", 0, 0),
            new EncounterInfo("CH3_BA_2", 0, 0),
            new EncounterInfo("CH3_BA_3", 0, 0),
            new EncounterInfo("CH3_BA_4", 0, 0),
            new EncounterInfo("CH3_BA_5", 0, 0)
        };
        Collectibles = new UnlockPair[]
        {
            new UnlockPair("CH3-photo", true),
        };
        ChapterEncounters.Add("Chapter 3", new ChapterInfo(Encounters, new UnlockPair[] { new UnlockPair("EldoradoPiece002", true) }, Collectibles));

        //Driftwood2
        Encounters = new EncounterInfo[]
        {
            new EncounterInfo("Sullivan", true),
        };
        Collectibles = new UnlockPair[]
        {
            new UnlockPair("D2-poster-ramirez", true)
        };
        // NPC entries use the two-argument constructor; SetNPCLife later overwrites their IsAlive
        // from Tags.
        ChapterEncounters.Add("DriftwoodTown 2", new ChapterInfo(Encounters, new UnlockPair[] { }, Collectibles));

        //Chapter4
        Encounters = new EncounterInfo[]
        {
            new EncounterInfo("CH4_BA_1", 0, 0),
            new EncounterInfo("CH4_BA_2", 0, 0),
            new EncounterInfo("CH4_BA_3", 0, 0),
            new EncounterInfo("CH4_BA_4", 0, 0),
            new EncounterInfo("CH4_BA_5", 0, 0)
        };
        Collectibles = new UnlockPair[]
        {
            new UnlockPair("CH4-epaulet", true),
        };
        ChapterEncounters.Add("Chapter 4", new ChapterInfo(Encounters, new UnlockPair[] { new UnlockPair("EldoradoPiece003", true) }, Collectibles));


        //Chapter5
        Encounters = new EncounterInfo[]
        {
            new EncounterInfo("CH5_BA_1", 0, 0),
            new EncounterInfo("CH5_BA_2", 0, 0),
            new EncounterInfo("CH5_BA_3", 0, 0),
            new EncounterInfo("CH5_BA_4", 0, 0),
        };
        Collectibles = new UnlockPair[]
        {
            new UnlockPair("CH5-medals", true),
        };
        ChapterEncounters.Add("Chapter 5", new ChapterInfo(Encounters, new UnlockPair[] { new UnlockPair("EldoradoPiece004", true) }, Collectibles));

        //Driftwood3
        Encounters = new EncounterInfo[]
        {
            new EncounterInfo("Sullivan", true),
            new EncounterInfo("Ramirez", true)
        };
        Collectibles = new UnlockPair[]
        {
            new UnlockPair("D3-poster-vanessa", true)
        };
        ChapterEncounters.Add("DriftwoodTown 3", new ChapterInfo(Encounters, new UnlockPair[] { }, Collectibles));

        //Chapter6
        Encounters = new EncounterInfo[]
        {
            new EncounterInfo("CH6_BA_1", 0, 0),
            new EncounterInfo("CH6_BA_2", 0, 0),
            new EncounterInfo("CH6_BA_3", 0, 0),
            new EncounterInfo("CH6_BA_4", 0, 0),
            new EncounterInfo("CH6_BA_5", 0, 0)
        };
        Collectibles = new UnlockPair[]
        {
            new UnlockPair("CH6-knife", true),
            new UnlockPair("CH6-letter-king", true),
        };
        ChapterEncounters.Add("Chapter 6", new ChapterInfo(Encounters, new UnlockPair[] { new UnlockPair("EldoradoPiece005", true) }, Collectibles));

        //Driftwood4
        Encounters = new EncounterInfo[] 
        { 
            new EncounterInfo("D4_BA_1", 0, 0),
        };
        Collectibles = new UnlockPair[]
        {
            new UnlockPair("D4-train-ticket", true),
            new UnlockPair("D4-poster-jack", true)
        };
        ChapterEncounters.Add("DriftwoodTown 4", new ChapterInfo(Encounters, new UnlockPair[] { }, Collectibles));


        //Chapter7
        Encounters = new EncounterInfo[]
        {
            new EncounterInfo("CH7_BA_1", 0, 0)
        };
        Collectibles = new UnlockPair[]
        {
            new UnlockPair("CH7-map", true),
        };
        ChapterEncounters.Add("Chapter 7", new ChapterInfo(Encounters, new UnlockPair[] {  }, Collectibles));

        //Chapter8
        Encounters = new EncounterInfo[]
        {
            new EncounterInfo("CH8_BA_1", 0, 0),
            new EncounterInfo("CH8_BA_2", 0, 0)
        };
        Collectibles = new UnlockPair[]
        {
            new UnlockPair("CH8-star", true),
        };
        ChapterEncounters.Add("Chapter 8", new ChapterInfo(Encounters, new UnlockPair[] { }, Collectibles));

        //Chapter9
        Encounters = new EncounterInfo[]
        {
            new EncounterInfo("CH9_BA_1", 0, 0)
        };
        // The last chapter has one battle and no collectibles of either kind.
        ChapterEncounters.Add("Chapter 9", new ChapterInfo(Encounters, new UnlockPair[] { }, new UnlockPair[] {  }));

        #region fill keywords
        // Each collectible tag becomes a key whose value is the inverse of Locked. Every entry is
        // created locked, so each starts false, and a tag reused across chapters would make Add
        // throw.
        foreach(var kvp in ChapterEncounters)
        {
            for (int i = 0; i < kvp.Value.Mementos.Length; i++)
                Mementos.Add(kvp.Value.Mementos[i].ObjectTag, !kvp.Value.Mementos[i].Locked);


            for (int i=0; i< kvp.Value.LegendaryGunParts.Length; i++)
                LegendaryGunParts.Add(kvp.Value.LegendaryGunParts[i].ObjectTag, !kvp.Value.LegendaryGunParts[i].Locked);
        }

        #endregion
    }

    /// <summary>
    /// A tag plus a lock flag, used for chapter unlocks, mementos and gun parts. Instances are
    /// changed in place, so a holder of an entry sees later lock changes.
    /// </summary>
    [Serializable]
    public class UnlockPair
    {
        public string ObjectTag;
        public bool Locked;

        public UnlockPair(string tag, bool locked)
        {
            ObjectTag = tag;
            Locked = locked;
        }
    }

    /// <summary>
    /// The arrays keep their size; only the Locked flags of their elements change, through
    /// UpdateTags.
    /// </summary>
    public class ChapterInfo
    {
        public UnlockPair[] LegendaryGunParts;
        public UnlockPair[] Mementos;
        public EncounterInfo[] Encounters;

        public ChapterInfo(EncounterInfo[] encounters, UnlockPair[] gunParts, UnlockPair[] mementos)
        {
            LegendaryGunParts = gunParts;
            Mementos = mementos;
            Encounters = encounters;
        }

        /// <summary>
        /// Counts unlocked parts; a chapter with one part that is unlocked gives 1, and a chapter
        /// with none gives 0.
        /// </summary>
        public int AquiredGunParts
        {
            get
            {
                int count = 0;
                for(int i=0; i< LegendaryGunParts.Length; i++)
                {
                    if (!LegendaryGunParts[i].Locked)
                        count++;
                }

                return count;
            }
        }

        public int AquiredMementos
        {
            get
            {
                int count = 0;
                for (int i = 0; i < Mementos.Length; i++)
                {
                    if (!Mementos[i].Locked)
                        count++;
                }

                return count;
            }
        }


        /// <summary>
        /// Update locked legendary gun part and memento tags
        /// </summary>
        /// <param name="tags"></param>
        public void UpdateTags(List<string> tags)
        {
            // Every flag is set each time, and anything absent from tags is locked, so the result
            // depends only on the current list and not on earlier flags.
            for (int j = 0; j < LegendaryGunParts.Length; j++)
            {
                if (tags.Contains(LegendaryGunParts[j].ObjectTag))
                    LegendaryGunParts[j].Locked = false;
                else
                    LegendaryGunParts[j].Locked = true;
            }

            for (int j = 0; j < Mementos.Length; j++)
            {
                if (tags.Contains(Mementos[j].ObjectTag))
                    Mementos[j].Locked = false;
                else
                    Mementos[j].Locked = true;
            }
        }
    }

    /// <summary>
    /// Either an NPC entry with a name and an alive flag, or a battle entry with a name, top score
    /// and drop count; IsNPC tells which fields apply.
    /// </summary>
    public class EncounterInfo
    {
        public bool IsNPC;
        public bool IsAlive;
        public string Name;

        public int TopScore;
        public int DropCount;

        public EncounterInfo(string charName, bool isAlive)
        {
            IsNPC = true;
            Name = charName;
            IsAlive = isAlive;
        }

        public EncounterInfo(string battleName, int score, int drops)
        {
            IsNPC = false;
            Name = battleName;
            TopScore = score;
            DropCount = drops;
        }
    }

    #endregion

    /// <summary>
    /// Chapter order. ClearChapterData creates one UnlockedChapters entry per name in this order,
    /// and these names match the ChapterEncounters keys.
    /// </summary>
    public static readonly string[] CHAPTER_TAGS = new string[] { "Chapter 0", "Chapter 1", "DriftwoodTown", "Chapter 2", "Chapter 3", "DriftwoodTown 2", "Chapter 4",
        "Chapter 5", "DriftwoodTown 3", "Chapter 6", "DriftwoodTown 4", "Chapter 7", "Chapter 8", "Chapter 9"};

    /// <summary>
    /// Plain pair with a parameterless constructor, so both fields start at their defaults.
    /// </summary>
    [Serializable]
    public class SkillLevelPair
    {
        public string SkillTag;
        public int Level;

        public SkillLevelPair()
        { }
    }


    /// <summary>
    /// Rebuilds all four NPC states from Tags, and an alive tag wins when both tags exist. The
    /// states are then copied into NPC encounters by name. An entry counts as alive unless its NPC
    /// is Dead, so NotEncountered reads as alive. For example, with only Sullivan_dead in Tags,
    /// every Sullivan entry gets IsAlive false and Ramirez entries stay true.
    /// </summary>
    public void SetNPCLife()
    {
        SullivanAlive = NPCStates.NotEncountered;
        VanessaAlive = NPCStates.NotEncountered;
        RamirezAlive = NPCStates.NotEncountered;
        MarshalAlive = NPCStates.NotEncountered;

        if (Tags.Contains("Sullivan_alive"))
            SullivanAlive = NPCStates.Alive;
        else if (Tags.Contains("Sullivan_dead"))
            SullivanAlive = NPCStates.Dead;

        if (Tags.Contains("Ramirez_alive"))
            RamirezAlive = NPCStates.Alive;
        else if (Tags.Contains("Ramirez_dead"))
            RamirezAlive = NPCStates.Dead;

        if (Tags.Contains("Vanessa_alive"))
            VanessaAlive = NPCStates.Alive;
        else if (Tags.Contains("Vanessa_dead"))
            VanessaAlive = NPCStates.Dead;

        // These tags are spelled with a double l, and the loop below updates only Sullivan,
        // Ramirez and Vanessa entries.
        if (Tags.Contains("Marshall_alive"))
            MarshalAlive = NPCStates.Alive;
        else if (Tags.Contains("Marshall_dead"))
            MarshalAlive = NPCStates.Dead;

        foreach (var kvp in ChapterEncounters)
        {
            for (int i = 0; i < kvp.Value.Encounters.Length; i++)
            {
                if (kvp.Value.Encounters[i].IsNPC)
                {
                    if (string.Compare(kvp.Value.Encounters[i].Name, "Sullivan") == 0)
                        kvp.Value.Encounters[i].IsAlive = SullivanAlive == NPCStates.Dead ? false : true;
                    else if (string.Compare(kvp.Value.Encounters[i].Name, "Ramirez") == 0)
                        kvp.Value.Encounters[i].IsAlive = RamirezAlive == NPCStates.Dead ? false : true;
                    else if (string.Compare(kvp.Value.Encounters[i].Name, "Vanessa") == 0)
                        kvp.Value.Encounters[i].IsAlive = VanessaAlive == NPCStates.Dead ? false : true;
                }
            }
        }   
    }


    /// <summary>
    /// Adds one entry per skill, using its current level when realValues is true and NotLearned
    /// otherwise. A tag already present makes Add throw, so the dictionary must not already hold
    /// these tags.
    /// </summary>
    public void SetSkillsKeyWords(SkillBase[] skills, bool realValues = false)
    {
        for(int i=0; i<skills.Length; i++)
        {
            SkillsLevel.Add(skills[i].Tag, realValues? skills[i].CurrentLevel : SkillBase.SkillLevel.NotLearned);
        }
    }

    public void SetWeaponsKeyWords(WeaponBase[] weapons, bool realValues = false)
    {
        for (int i = 0; i < weapons.Length; i++)
        {
            WeaponsOwned.Add(weapons[i].Tag, realValues ? weapons[i].Purchased : false);
        }  

        DynamiteWeapon = "<none>";
        for(int i=0; i< weapons.Length; i++)
        {
            if(weapons[i].Default)
            {
                WeaponsOwned[weapons[i].Tag] = true;
                CurrentWeapon = weapons[i].Tag;
            }
        }
    }

    /// <summary>
    /// Removes the opposite of an alive or dead tag; for example, Sullivan_alive removes one
    /// Sullivan_dead. Replace swaps every occurrence, List.Remove drops only the first match, and
    /// the given tag itself is not added.
    /// </summary>
    public void CheckForTagExclusivity(string tag)
    {
        string forDeletion = string.Empty;
        if (tag.Contains("alive"))
        {
            forDeletion = tag.Replace("alive", "dead");
        }
        else if (tag.Contains("dead"))
        {
            forDeletion = tag.Replace("dead", "alive");
        }


        if (Tags.Contains(forDeletion))
            Tags.Remove(forDeletion);

    }
    /// <summary>
    /// Appends without a duplicate check, so a tag can appear more than once. When the tag names a
    /// memento or gun part, its flat flag turns true and the chapter flags are re-derived from
    /// Tags.
    /// </summary>
    public void AddTag(string tag)
    {
        Tags.Add(tag);

        if (Mementos.ContainsKey(tag))
        {
            Mementos[tag] = true;
            UpdateCollectibles();
        }

        if (LegendaryGunParts.ContainsKey(tag))
        {
            LegendaryGunParts[tag] = true;
            UpdateCollectibles();
        }
    }

    /// <summary>
    /// Removes every copy of the tag; the index steps back after RemoveAt so the element that
    /// shifted into slot i is checked too.
    /// </summary>
    public void RemoveTag(string tag)
    {
        for(int i=0; i< Tags.Count; i++)
        {
            if(Tags[i].CompareTo(tag)==0)
            {
                Tags.RemoveAt(i);
                i--;
            }
        }

        if(Mementos.ContainsKey(tag))
        {
            Mementos[tag] = false;
            UpdateCollectibles();
        }

        if (LegendaryGunParts.ContainsKey(tag))
        {
            LegendaryGunParts[tag] = false;
            UpdateCollectibles();
        }
    }

    /// <summary>
    /// NOTE: I would of put this in the constructor but the constructor calls are called in a very indirect
    /// way, so the fields that this function references arnt asigned yet.
    /// </summary>
    public void FixWeaponTags()
    {
        // Works in two passes: owned weapons gain a tag, then weapons whose tag is present are
        // marked owned. WeaponsOwned must already hold an entry for every UnlockableManager
        // weapon, because the indexer throws on a missing key.
        foreach (var kpv in WeaponsOwned)
        {
            if (kpv.Value && !Tags.Contains(kpv.Key))
                Tags.Add(kpv.Key);
        }

        for (int i = 0; i < UnlockableManager.Instance.PlayerWeapons.Length; i++)
        {
            var weapon = UnlockableManager.Instance.PlayerWeapons[i];

            if (Tags.Contains(weapon.Tag) && !WeaponsOwned[weapon.Tag])
            {
                WeaponsOwned[weapon.Tag] = true;
                // Also marks the weapon object as purchased, not only the profile dictionary.
                weapon.Purchased = true;
            }
        }
    }

    /// <summary>
    /// Returns true if any of the save tag contains this substring
    /// </summary>
    /// <param name="substring"></param>
    /// <returns></returns>
    public bool HasTagWithSubstring(string substring)
    {
        // Uses an ordinal, case-sensitive substring test; for example, "alive" matches if any NPC
        // has an alive tag.
        for(int i=0; i< Tags.Count; i++)
        {
            if (Tags[i].Contains(substring))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Re-derives every chapter's memento and gun part lock flags from the whole Tags list; the
    /// flat dictionaries are not touched here.
    /// </summary>
    public void UpdateCollectibles()
    {
        foreach(var kvp in ChapterEncounters)
        {
            kvp.Value.UpdateTags(Tags);
        }
    }

    /// <summary>
    /// Linear search with a culture-aware comparison. It returns the entry itself, so setting
    /// Locked on it changes the profile, or null when no chapter has that tag.
    /// </summary>
    public UnlockPair GetChapterLock(string tag)
    {
        for(int i=0; i<UnlockedChapters.Count; i++)
        {
            if (string.Compare(UnlockedChapters[i].ObjectTag, tag) == 0)
                return UnlockedChapters[i];
        }

        return null;
    }

    /// <summary>
    /// Case-insensitive name match that returns the first hit found while enumerating chapters.
    /// Sullivan appears in two chapters, so only one of those entries is reachable here; null means
    /// no match.
    /// </summary>
    public EncounterInfo GetEncounterInfo(string name)
    {
        foreach(var kvp in ChapterEncounters)
        {
            for (int i = 0; i < kvp.Value.Encounters.Length; i++)
            {
                if (string.Compare(kvp.Value.Encounters[i].Name, name, ignoreCase: true) == 0)
                    return kvp.Value.Encounters[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Counts battle entries only and skips NPC ones; with the tables ClearChapterData builds, this
    /// gives 31.
    /// </summary>
    public int GetEncounterCount()
    {
        int count = 0;
        foreach (var kvp in ChapterEncounters)
        {
            for (int i = 0; i < kvp.Value.Encounters.Length; i++)
            {
                if (!kvp.Value.Encounters[i].IsNPC)
                    count++;
            }
        }

        return count;
    }
}
