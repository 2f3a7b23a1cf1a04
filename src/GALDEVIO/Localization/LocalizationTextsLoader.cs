/*
 * Turns a language and a resource name into a Resources path of the form
 * Localization/{language}/Name.{language}, loads that TextAsset and deserializes its text with
 * JsonUtility into the matching resources type. The class holds no state, so callers create a
 * fresh instance per use, and every call loads and parses again. Most methods take only a
 * language. The chapter-based ones also pick between CH and D file names by chapter ID and throw
 * when the file is absent. The personality ones pick a folder by skill path, and the quest-tip and
 * bounty ones return a single entry from the parsed file.
 */
using GALDEVIO.UI;
using GALDEVIO.UI.DeadOrAlive;
using UnityEngine;

namespace GALDEVIO.Localization
{
    /// <summary>
    /// Loads texts resources from the Game ( from JSON file)
    /// </summary>
    public class LocalizationTextsLoader
    {
        public LocalizationTextsLoader()
        {
        }

        /// <summary>
        /// Each language-only loader below follows the same three steps as this one: build the
        /// path, load the TextAsset, parse it. Only the file name, the subfolder and the result
        /// type differ.
        /// </summary>
        public MementoTextResources GetMementoTextResources(AvailableLanguages language)
        {
            // The language fills {0} twice, as the folder and as the file suffix, and the enum is
            // written out by its member name. Resources.Load takes a path relative to a Resources
            // folder, without extension, and returns null when nothing matches, in which case
            // reading .text throws a NullReferenceException.
            TextAsset jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/MementoTextResources.{0}", language));
            // JsonUtility fills only public or serialized fields whose names match the JSON keys.
            // Keys absent from the file leave those fields at their defaults.
            MementoTextResources mementoTextResources = JsonUtility.FromJson<MementoTextResources>(jsonFile.text);
            return mementoTextResources;
        }

        public DeadOrAliveTextResources GetDeadOrAliveTextResources(AvailableLanguages language)
        {
            TextAsset jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/DeadOrAliveTextResources.{0}", language));
            DeadOrAliveTextResources daolTextResources = JsonUtility.FromJson<DeadOrAliveTextResources>(jsonFile.text);
            return daolTextResources;
        }

        public ConfirmationMessageTextResources GetConfirmationMessageTextResources(AvailableLanguages language)
        {
            TextAsset jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/ConfirmationMessageTextResources.{0}", language));
            ConfirmationMessageTextResources cmTextResources = JsonUtility.FromJson<ConfirmationMessageTextResources>(jsonFile.text);
            return cmTextResources;
        }

        public CharacterScreenTextResources GetCharacterScreenTextResources(AvailableLanguages language)
        {
            TextAsset jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/CharacterScreenTextResources.{0}", language));
            CharacterScreenTextResources chractersScreenTextResources = JsonUtility.FromJson<CharacterScreenTextResources>(jsonFile.text);
            return chractersScreenTextResources;
        }

        public CharactersTextResources GetCharactersTextResources(AvailableLanguages language)
        {
            TextAsset jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/CharactersTextResources.{0}", language));
            CharactersTextResources chractersScreenTextResources = JsonUtility.FromJson<CharactersTextResources>(jsonFile.text);
            return chractersScreenTextResources;
        }

        public ChapterSelectTextResources GetChapterSelectTextResources(AvailableLanguages language)
        {
            TextAsset jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/ChapterSelectTextResources.{0}", language));
            ChapterSelectTextResources chapSelTextResources = JsonUtility.FromJson<ChapterSelectTextResources>(jsonFile.text);
            return chapSelTextResources;
        }

        public ArenaNameTextResources GetAreneNameTextResources(AvailableLanguages language)
        {
            // The asset name here, ChapterArenaNames, does not follow the TypeNameTextResources
            // pattern of its neighbours, so renaming the type does not rename the file.
            TextAsset jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/ChapterArenaNames.{0}", language));
            ArenaNameTextResources arenaNameTextResources = JsonUtility.FromJson<ArenaNameTextResources>(jsonFile.text);
            return arenaNameTextResources;
        }

        public ArenaObjectivesTextResources GetArenaObjectivesTextResources(AvailableLanguages language)
        {
            TextAsset jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/ArenaObjectivesTextResources.{0}", language));
            ArenaObjectivesTextResources arenaObjTextResources = JsonUtility.FromJson<ArenaObjectivesTextResources>(jsonFile.text);
            return arenaObjTextResources;
        }

        public ChapterTitleTextResources GetChapterTitleTextResources(AvailableLanguages language)
        {
            TextAsset jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/ChapterTitleTextResources.{0}", language));
            ChapterTitleTextResources chTitleTextResources = JsonUtility.FromJson<ChapterTitleTextResources>(jsonFile.text);
            return chTitleTextResources;
        }

        public GunSelectScreenTextResources GetGunSelectScreenTextResources(AvailableLanguages language)
        {
            TextAsset jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/GunSelectScreenTextResources.{0}", language));
            GunSelectScreenTextResources gunSelectTextResources = JsonUtility.FromJson<GunSelectScreenTextResources>(jsonFile.text);
            return gunSelectTextResources;
        }

        public PauseScreenTextResources GetPauseScreenTextResources(AvailableLanguages language)
        {
            TextAsset jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/PauseScreenTextResources.{0}", language));
            PauseScreenTextResources pauseScreenTextResources = JsonUtility.FromJson<PauseScreenTextResources>(jsonFile.text);
            return pauseScreenTextResources;
        }

        /// <summary>
        /// Takes the language first and a tag second, and returns the nested QuestTipTextResource
        /// rather than the whole holder.
        /// </summary>
        public QuestTipsTextResources.QuestTipTextResource GetQuestTipTextResource(AvailableLanguages language, string tipTag)
        {
            TextAsset jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/QuestTipsTextResources.{0}", language));
            QuestTipsTextResources questResourceHolder = JsonUtility.FromJson<QuestTipsTextResources>(jsonFile.text);
            // The whole quest-tips file is parsed on each call, and only the entry
            // GetResourceByTag picks for tipTag is returned.
            return questResourceHolder.GetResourceByTag(tipTag);
        }

        public BountySpecificTextResources.BountyTextResources GetBountySpecificTextResources(AvailableLanguages language, string bountyID)
        {
            // This file sits in a BountyBoard subfolder under the language folder, like the
            // bounty-board labels file.
            TextAsset jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/BountyBoard/BountySpecificTextResources.{0}", language));
            BountySpecificTextResources bountyHolder = JsonUtility.FromJson<BountySpecificTextResources>(jsonFile.text);
            // The full bounty file is parsed each time, then narrowed to the entry
            // GetBountyTextResources returns for bountyID.
            return bountyHolder.GetBountyTextResources(bountyID);
        }

        public DefeatScreenTextResources GetDefeatScreenTextResources(AvailableLanguages language)
        {
            TextAsset jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/DefeatScreenTextResources.{0}", language));
            DefeatScreenTextResources defeatScreenResHolder = JsonUtility.FromJson<DefeatScreenTextResources>(jsonFile.text);
            return defeatScreenResHolder;
        }

        public TriumphScreenTextResources GetTriumphScreenTextResources(AvailableLanguages language)
        {
            TextAsset jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/TriumphScreenTextResources.{0}", language));
            TriumphScreenTextResources triumphScreenResHolder = JsonUtility.FromJson<TriumphScreenTextResources>(jsonFile.text);
            return triumphScreenResHolder;
        }

        public SubtitlesTextResources GetSubtitlesTextResources(AvailableLanguages language, int chapterID)
        {
            TextAsset jsonFile;

            // Chapter IDs below 111 map to CH files named by the ID itself, and 111 and above map
            // to D files numbered from 1. So 5 gives CH5_Subtitles, 111 gives D1_Subtitles and 113
            // gives D3_Subtitles.
            if (chapterID<111)
            {
                jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/Subtitles/CH{1}_Subtitles.{0}", language, chapterID));
            }
            else
            {
                // (chapterID - 111) + 1 turns 111 into 1. There is no upper limit, so a large ID
                // simply names a higher D file, which then may not be found.
                jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/Subtitles/D{1}_Subtitles.{0}", language, (chapterID - 111) + 1));
            }

            // Unlike the single-file loaders, a missing chapter file raises FileNotFoundException,
            // with no message or file name, before any parsing is attempted.
            if (jsonFile == null)
            {
                throw new System.IO.FileNotFoundException();
            }

            SubtitlesTextResources subtitlesTextResources = JsonUtility.FromJson<SubtitlesTextResources>(jsonFile.text);

            return subtitlesTextResources;
        }

        public SpeechBubblesModel GetSpeechBubblesModel(AvailableLanguages language, int chapterID)
        {
            TextAsset jsonFile;

            // Same ID split as the subtitles loader, but the files live in the Dialogues folder:
            // 111 gives D1_SpeechBubbles and 7 gives CH7_SpeechBubbles.
            if (chapterID < 111)
            {
                jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/Dialogues/CH{1}_SpeechBubbles.{0}", language, chapterID));
            }
            else
            {
                jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/Dialogues/D{1}_SpeechBubbles.{0}", language, (chapterID - 111) + 1));
            }

            if (jsonFile == null)
            {
                throw new System.IO.FileNotFoundException();
            }

            SpeechBubblesModel model = JsonUtility.FromJson<SpeechBubblesModel>(jsonFile.text);

            return model;
        }
        public LoadingScreenTextResources GetLoadingScreenTextResources(AvailableLanguages language)
        {
            TextAsset jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/LoadingScreenTextResources.{0}", language));
            LoadingScreenTextResources loadingScreenTextResources = JsonUtility.FromJson<LoadingScreenTextResources>(jsonFile.text);
            return loadingScreenTextResources;
        }

        public ChapterDialoguesModel GetChapterDialoguesModel(AvailableLanguages language, int chapterID)
        {
            TextAsset jsonFile;

            // Shares the Dialogues folder with the speech-bubble files and differs only by the
            // _Dialogues suffix; 112 gives D2_Dialogues and 3 gives CH3_Dialogues.
            if (chapterID < 111)
            {
                jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/Dialogues/CH{1}_Dialogues.{0}", language, chapterID));
            }
            else
            {
                jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/Dialogues/D{1}_Dialogues.{0}", language, (chapterID - 111) + 1));
            }

            if (jsonFile == null)
            {
                throw new System.IO.FileNotFoundException();
            }

            ChapterDialoguesModel model = JsonUtility.FromJson<ChapterDialoguesModel>(jsonFile.text);

            return model;
        }

        public RadialItemsTextResources GetActionItemsDesriptionTextResources(AvailableLanguages language)
        {
            // Action and skill item descriptions come from two files in the RadialMenu folder but
            // deserialize into the same RadialItemsTextResources type.
            TextAsset jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/RadialMenu/ActionItemsDescriptions.{0}", language));
            RadialItemsTextResources itemsDescTextResources = JsonUtility.FromJson<RadialItemsTextResources>(jsonFile.text);
            return itemsDescTextResources;
        }

        public RadialItemsTextResources GetSkillItemsDescriptionTextResources(AvailableLanguages language)
        {
            TextAsset jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/RadialMenu/SkillItemsDescriptions.{0}", language));
            RadialItemsTextResources itemsDescTextResources = JsonUtility.FromJson<RadialItemsTextResources>(jsonFile.text);
            return itemsDescTextResources;
        }

        public StartGameTextResources GetStartGameTextResources(AvailableLanguages language)
        {
            TextAsset jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/StartGameTextResources.{0}", language));
            StartGameTextResources startGameTextResources = JsonUtility.FromJson<StartGameTextResources>(jsonFile.text);
            return startGameTextResources;
        }

        public MainMenuTextResources GetMainMenuTextResources(AvailableLanguages language)
        {
            TextAsset jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/MainMenuTextResources.{0}", language));
            MainMenuTextResources mainMenuTextResources = JsonUtility.FromJson<MainMenuTextResources>(jsonFile.text);
            return mainMenuTextResources;
        }

        public SettingsTextResources GetSettingsTextResources(AvailableLanguages language)
        {
            TextAsset jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/SettingsTextResources.{0}", language));
            SettingsTextResources settingsTextResources = JsonUtility.FromJson<SettingsTextResources>(jsonFile.text);
            return settingsTextResources;
        }

        public BountyBoardTextResources GetBountyBoardTextResources(AvailableLanguages language)
        {
            TextAsset jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/BountyBoard/BountyBoardTextResources.{0}", language));
            BountyBoardTextResources bountyBoardTextResources = JsonUtility.FromJson<BountyBoardTextResources>(jsonFile.text);
            return bountyBoardTextResources;
        }

        /// <summary>
        /// The method name says store while the file and type say shop; the gun shop controller
        /// calls it under this name.
        /// </summary>
        public GunShopTextResources GetGunStoreTextResources(AvailableLanguages language)
        {
            TextAsset jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/GunShopTextResources.{0}", language));
            GunShopTextResources gunShopTextResources = JsonUtility.FromJson<GunShopTextResources>(jsonFile.text);
            return gunShopTextResources;
        }

        public SkillTreeTextResources GetSkillTreeResources(AvailableLanguages language)
        {
            // The skill tree and path select texts are plain per-language files at the top of the
            // language folder.
            TextAsset jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/SkillTreeTextResources.{0}", language));
            SkillTreeTextResources skillTextRes = JsonUtility.FromJson<SkillTreeTextResources>(jsonFile.text);
            return skillTextRes;
        }

        public PathSelectTextResources GetPathSelectResources(AvailableLanguages language)
        {
            TextAsset jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/PathSelectTextResources.{0}", language));
            PathSelectTextResources pathSelectTextRes = JsonUtility.FromJson<PathSelectTextResources>(jsonFile.text);
            return pathSelectTextRes;
        }

        public PersonalityTextResources GetPersonalityTextResources(SkillControl.SkillPath personalityType, AvailableLanguages language)
        {
            string file;
            // Good and Ugly have their own folders. Every other SkillPath value falls to the
            // default branch and loads the BadPersonality file.
            switch (personalityType)
            {
                case SkillControl.SkillPath.Good:
                    file = string.Format("Localization/{0}/Personalities/GoodPersonality/GoodPersonalityTextResources.{0}", language);
                    break;
                case SkillControl.SkillPath.Ugly:
                    file = string.Format("Localization/{0}/Personalities/UglyPersonality/UglyPersonalityTextResources.{0}", language);
                    break;
                default:
                    file = string.Format("Localization/{0}/Personalities/BadPersonality/BadPersonalityTextResources.{0}", language);
                    break;
            }


            // The switch assigns file on every branch, so only the load or the parse can fail
            // here, as in the other loaders.
            TextAsset jsonFile = Resources.Load<TextAsset>(file);
            PersonalityTextResources personTextRes = JsonUtility.FromJson<PersonalityTextResources>(jsonFile.text);
            return personTextRes;
        }

        public CardsTextResources GetCardsResources(SkillControl.SkillPath personalityType, AvailableLanguages language)
        {
            string file;
            // Same folder choice as GetPersonalityTextResources, with a Cards prefix on the file
            // name. The arguments come skill path first, then language.
            switch (personalityType)
            {
                case SkillControl.SkillPath.Good:
                    file = string.Format("Localization/{0}/Personalities/GoodPersonality/CardsGoodPersonalityTextResources.{0}", language);
                    break;
                case SkillControl.SkillPath.Ugly:
                    file = string.Format("Localization/{0}/Personalities/UglyPersonality/CardsUglyPersonalityTextResources.{0}", language);
                    break;
                default:
                    file = string.Format("Localization/{0}/Personalities/BadPersonality/CardsBadPersonalityTextResources.{0}", language);
                    break;
            }


            TextAsset jsonFile = Resources.Load<TextAsset>(file);
            CardsTextResources cardsTextRes = JsonUtility.FromJson<CardsTextResources>(jsonFile.text);
            return cardsTextRes;
        }

        public GunsTextResources GetGunsTextResources(AvailableLanguages language)
        {
            // Returns the parsed set directly. The gun shop and gun-select controllers call this
            // each time they need gun texts, so each call reads and parses the file again.
            TextAsset jsonFile = Resources.Load<TextAsset>(string.Format("Localization/{0}/GunsTextResources.{0}", language));
            return JsonUtility.FromJson<GunsTextResources>(jsonFile.text);
        }
    }

}
