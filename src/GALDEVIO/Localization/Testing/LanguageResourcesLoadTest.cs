/*
 * Runs NUnit checks that every localized text resource loads for every AvailableLanguages value
 * and that the loaded models have no missing values. Each [Test] hands a per-resource strategy to
 * TestJSONLoading, which calls it once per language with one shared LocalizationTextsLoader. Most
 * strategies fetch one model and pass it to checkFieldsNull, which walks public and non-public
 * fields and recurses into JsonModel elements of collections. A few strategies use a shallow loop
 * over public fields only. Per-chapter resources are probed from chapter 1 upward until the loader
 * throws FileNotFoundException.
 */
using GALDEVIO.Localization;
using NUnit.Framework;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using GALDEVIO.Localization.Testing;

namespace GALDEVIO.Localization.Testing
{

    public class LanguageResourcesLoadTest
    {

        /// <summary>
        /// Runs the strategy once per declared language with the same loader instance; the first
        /// failing assertion throws and ends the test, so later languages in the enum go unchecked
        /// for that run.
        /// </summary>
        private void TestJSONLoading(Action<LocalizationTextsLoader, AvailableLanguages> testStrategy)
        {
            LocalizationTextsLoader languageResourcesManager = new LocalizationTextsLoader();
            var languages = Enum.GetValues(typeof(AvailableLanguages)).Cast<AvailableLanguages>();

            foreach (var language in languages)
            {
                //test all language JSON text for paths types
                testStrategy(languageResourcesManager, language);
            }
        }

        /// <summary>
        /// The tests below differ only in the strategy they pass; the checks themselves live in the
        /// private strategy methods further down.
        /// </summary>
        [Test]
        public void MementoJSONLoadTest()
        {
            TestJSONLoading(testMementoTextResources);
        }

        [Test]
        public void DeadOrAliveJSONLoadTest()
        {
            TestJSONLoading(testDeadOrAliveTextResources);
        }
        
        [Test]
        public void ConfirmationMessageJSONLoadTest()
        {
            TestJSONLoading(testConfirmationMessageTextResources);
        }
        
        [Test]
        public void CharacterScreenJSONLoadTest()
        {
            TestJSONLoading(testCharacterScreenTextResources);
        }
            
        [Test]
        public void CharactersTextsJSONLoadTest()
        {
            TestJSONLoading(testCharactersTextResources);
        }
        
        [Test]
        public void ChapterSelectTextsJSONLoadTest()
        {
            TestJSONLoading(testChapterSelectTextResources);
        }
        
        [Test]
        public void ObjectivesTextsJSONLoadTest()
        {
            TestJSONLoading(testObjectivesTextResources);
        }
        
        [Test]
        public void ChapterTitleTextsJSONLoadTest()
        {
            TestJSONLoading(chapterTitleTextResources);
        }
        
        [Test]
        public void PauseScreenJSONLoadText()
        {
            TestJSONLoading(testPauseScreenTextResources);
        }
        
        [Test]
        public void GunSelectJSONLoadTest()
        {
            TestJSONLoading(testGunSelectTextResources);
        }
        
        [Test]
        public void DefeatScreenJSONLoadTest()
        {
            TestJSONLoading(testDefeatScreenResources);
        }
        
        [Test]
        public void TriumphScreenJSONLoadTest()
        {
            TestJSONLoading(testTriumphScreenResources);
        }
        
        [Test]
        public void SubtitlesJSONLoadTest()
        {
            TestJSONLoading(testSubtitlesResources);
        }
        
        [Test]
        public void SpeechBubblesJSONLoadingTest()
        {
            TestJSONLoading(testSpeechBubblesResources);
        }
        
        [Test]
        public void BountyBoardJSONLoadingTest()
        {
            TestJSONLoading(testBountyBoardTextResources);
        }
        
        [Test]
        public void DialoguesJSONLoadingTest()
        {
            TestJSONLoading(testDialoguesResources);
        }
        
        [Test]
        public void PathSelectJSONLoadingTest()
        {
            TestJSONLoading(testPathSelectResources);
        }
        
        [Test]
        public void SkillTreeJSONLoadingTest()
        {
            TestJSONLoading(testSkillTreeResources);
        }
        
        [Test]
        public void GunStoreJSONLoadingTest()
        {
            TestJSONLoading(testGunStoreResources);
        }
        
        [Test]
        public void GunsTextsJSONLoadingTest()
        {
            TestJSONLoading(testGunsTextResources);
        }
        
        [Test]
        public void SettingsJSONLoadingTest()
        {
            TestJSONLoading(testSettingsResources);
        }
        
        [Test]
        public void MainMenuJSONLoadingTest()
        {
            TestJSONLoading(testMainMenuResources);
        }
        
        [Test]
        public void StartGameJSONLoadingTest()
        {
            TestJSONLoading(testStartGameResources);
        }
        
        [Test]
        public void LoadingScreenJSONLoadingTest()
        {
            TestJSONLoading(testLoadingScreenTextResources);
        }

        /// <summary>
        /// Checks personality and card texts for every pair of language and SkillControl.SkillPath
        /// value. Only public instance fields one level deep are checked, with no -1 test, so a
        /// value-type field always passes because its boxed value is never null.
        /// </summary>
        [Test]
        public void LanguageResourcesLoadTestSimplePasses()
        {
            LocalizationTextsLoader languageResourcesManager = new LocalizationTextsLoader();
            // Each SkillPath value is used as the personality key for both lookups below.
            var personalities = Enum.GetValues(typeof(SkillControl.SkillPath)).Cast<SkillControl.SkillPath>();
            var languages = Enum.GetValues(typeof(AvailableLanguages)).Cast<AvailableLanguages>();

            foreach (var language in languages)
            {
                foreach (var personality in personalities)
                {
                    PersonalityTextResources personalityTextResources = languageResourcesManager.GetPersonalityTextResources(personality, language);
                    Assert.IsNotNull(personalityTextResources);
                    FieldInfo[] fields = personalityTextResources.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
                    foreach (var field in fields)
                    {
                        Assert.IsNotNull(field.GetValue(personalityTextResources));
                    }
                    Debug.Log(string.Format("PersonalityTextResources personality {0} are cool.", personality));

                    CardsTextResources cardsTextResources = languageResourcesManager.GetCardsResources(personality, language);
                    Assert.IsNotNull(cardsTextResources);
                    // Each element of CardResources is checked field by field; the logged card ID
                    // is simply the array position i.
                    for (int i = 0; i < cardsTextResources.CardResources.Length; i++)
                    {
                        FieldInfo[] fields2 = cardsTextResources.CardResources[i].GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
                        foreach (var field in fields2)
                        {
                            Assert.IsNotNull(field.GetValue(cardsTextResources.CardResources[i]));
                        }
                        Debug.Log(string.Format("SkillCardTextResources personality: {0}, cardID: {1} are cool.", personality, i));
                    }
                    Debug.Log(string.Format("CardsTextResources personality {0} are cool.", personality));
                }
                Debug.Log(string.Format("------------Language: {0} is cool.-------------", language));
            }
        }

        /// <summary>
        /// The loop ends only when GetChapterDialoguesModel throws FileNotFoundException, so
        /// chapters must be numbered without gaps: with files for chapters 1, 2 and 4, chapters 1
        /// and 2 are checked and the probe stops at 3. If chapter 1 is absent nothing is checked
        /// and the strategy passes; any other exception fails the test.
        /// </summary>
        private void testDialoguesResources(LocalizationTextsLoader languageMan, AvailableLanguages language)
        {
            int chapterNumberIndex = 1;
            while (true)
            {
                ChapterDialoguesModel model;
                try
                {
                    model = languageMan.GetChapterDialoguesModel(language, chapterNumberIndex);
                }
                catch (FileNotFoundException)
                {
                    break;
                }
                // Asserting non-null first gives a clear failure, since checkFieldsNull calls
                // GetType on the model and a null would surface as a NullReferenceException
                // instead.
                Assert.IsNotNull(model);
                checkFieldsNull(model);
                chapterNumberIndex++;
            }
        }

        private void testMementoTextResources(LocalizationTextsLoader languageMan, AvailableLanguages language)
        {
            MementoTextResources model = languageMan.GetMementoTextResources(language);
            Assert.IsNotNull(model);
            checkFieldsNull(model);
        }

        private void testDeadOrAliveTextResources(LocalizationTextsLoader languageMan, AvailableLanguages language)
        {
            DeadOrAliveTextResources model = languageMan.GetDeadOrAliveTextResources(language);
            Assert.IsNotNull(model);
            checkFieldsNull(model);
        }
        
        private void testConfirmationMessageTextResources(LocalizationTextsLoader languageMan, AvailableLanguages language)
        {
            ConfirmationMessageTextResources model = languageMan.GetConfirmationMessageTextResources(language);
            Assert.IsNotNull(model);
            checkFieldsNull(model);
        }
        
        private void testCharacterScreenTextResources(LocalizationTextsLoader languageMan, AvailableLanguages language)
        {
            CharacterScreenTextResources model = languageMan.GetCharacterScreenTextResources(language);
            Assert.IsNotNull(model);
            checkFieldsNull(model);
        }

        private void testCharactersTextResources(LocalizationTextsLoader languageMan, AvailableLanguages language)
        {
            CharactersTextResources model = languageMan.GetCharactersTextResources(language);
            Assert.IsNotNull(model);
            checkFieldsNull(model);
        }
        
        private void testChapterSelectTextResources(LocalizationTextsLoader languageMan, AvailableLanguages language)
        {
            ChapterSelectTextResources model = languageMan.GetChapterSelectTextResources(language);
            Assert.IsNotNull(model);
            checkFieldsNull(model);
        }
        
        private void testObjectivesTextResources(LocalizationTextsLoader languageMan, AvailableLanguages language)
        {
            ArenaObjectivesTextResources model = languageMan.GetArenaObjectivesTextResources(language);
            Assert.IsNotNull(model);
            checkFieldsNull(model);
        }
        
        private void chapterTitleTextResources(LocalizationTextsLoader languageMan, AvailableLanguages language)
        {
            ChapterTitleTextResources model = languageMan.GetChapterTitleTextResources(language);
            Assert.IsNotNull(model);
            checkFieldsNull(model);
        }

        private void testPauseScreenTextResources(LocalizationTextsLoader languageMan, AvailableLanguages language)
        {
            PauseScreenTextResources model = languageMan.GetPauseScreenTextResources(language);
            Assert.IsNotNull(model);
            checkFieldsNull(model);
        }

        private void testGunSelectTextResources(LocalizationTextsLoader languageMan, AvailableLanguages language)
        {
            GunSelectScreenTextResources model = languageMan.GetGunSelectScreenTextResources(language);
            Assert.IsNotNull(model);
            checkFieldsNull(model);
        }

        private void testDefeatScreenResources(LocalizationTextsLoader languageMan, AvailableLanguages language)
        {
            DefeatScreenTextResources model = languageMan.GetDefeatScreenTextResources(language);
            Assert.IsNotNull(model);
            checkFieldsNull(model);
        }

        private void testTriumphScreenResources(LocalizationTextsLoader languageMan, AvailableLanguages language)
        {
            TriumphScreenTextResources model = languageMan.GetTriumphScreenTextResources(language);
            Assert.IsNotNull(model);
            checkFieldsNull(model);
        }

        /// <summary>
        /// Same chapter probe as the dialogue check, for subtitles. The index is logged before each
        /// chapter and once after the loop, when it is one past the last chapter loaded, for
        /// example 5 when chapters 1 to 4 exist.
        /// </summary>
        private void testSubtitlesResources(LocalizationTextsLoader languageMan, AvailableLanguages language)
        {
            int chapterNumberIndex = 1;
            while (true)
            {
                SubtitlesTextResources model;
                try
                {
                    model = languageMan.GetSubtitlesTextResources(language, chapterNumberIndex);
                }
                catch (FileNotFoundException)
                {
                    break;
                }
                Debug.Log(chapterNumberIndex);
                Assert.IsNotNull(model);
                checkFieldsNull(model);
                chapterNumberIndex++;
            }
            Debug.Log(chapterNumberIndex);
        }

        /// <summary>
        /// Same chapter probe again, for speech bubble models.
        /// </summary>
        private void testSpeechBubblesResources(LocalizationTextsLoader languageMan, AvailableLanguages language)
        {
            int chapterNumberIndex = 1;
            while (true)
            {
                SpeechBubblesModel model;
                try
                {
                    model = languageMan.GetSpeechBubblesModel(language, chapterNumberIndex);
                }
                catch (FileNotFoundException)
                {
                    break;
                }
                Assert.IsNotNull(model);
                checkFieldsNull(model);
                chapterNumberIndex++;
            }
        }

        /// <summary>
        /// Checks every instance field of the model's runtime type, public and non-public. Private
        /// fields declared in base classes are not returned by GetFields on the derived type, so
        /// they are not checked. Collection fields are then walked element by element, recursing
        /// into JsonModel elements so nested models get the same full check.
        /// </summary>
        private void checkFieldsNull(System.Object model)
        {
            FieldInfo[] fields = model.GetType().GetFields(BindingFlags.Public
                                                   | BindingFlags.NonPublic
                                                   | BindingFlags.Instance);
            foreach (var field in fields)
            {
                // Runs before the collection walk, so a null array fails here rather than being
                // silently skipped by the as-cast below.
                checkFieldNull(field, model);
                //Array support
                if ((field.GetValue(model) as System.Collections.IEnumerable) != null)
                {
                    foreach (System.Object value in field.GetValue(model) as System.Collections.IEnumerable)
                    {
                        if (value as JsonModel != null)
                        {
                            checkFieldsNull(value);
                        }
                        else if (field.GetValue(model) as ValueType != null)
                        {
                            Assert.AreNotEqual(-1, value);
                        }
                        else
                        {
                            Assert.IsNotNull(value);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// A boxed value-type field (int, float, enum and so on) fails only when it equals -1, e.g.
        /// an int holding -1 fails while 0 passes. Boxed values are never null, so only reference
        /// fields take the null check.
        /// </summary>
        private void checkFieldNull(FieldInfo field, System.Object model)
        {
            if (field.GetValue(model) as ValueType != null)
            {
                Assert.AreNotEqual(-1, field.GetValue(model));
            }
            else
            {
                Assert.IsNotNull(field.GetValue(model));
            }
        }

        /// <summary>
        /// Shallow check: only public instance fields of the model itself must be non-null, with no
        /// recursion into arrays and no -1 test. The main menu, settings, path select, skill tree
        /// and gun store strategies use the same loop.
        /// </summary>
        private void testStartGameResources(LocalizationTextsLoader languageMan, AvailableLanguages language)
        {
            StartGameTextResources model = languageMan.GetStartGameTextResources(language);
            Assert.IsNotNull(model);
            FieldInfo[] fields = model.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
            foreach (var field in fields)
            {
                Assert.IsNotNull(field.GetValue(model));
            }
        }

        private void testMainMenuResources(LocalizationTextsLoader languageMan, AvailableLanguages language)
        {
            MainMenuTextResources model = languageMan.GetMainMenuTextResources(language);
            Assert.IsNotNull(model);
            FieldInfo[] fields = model.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
            foreach (var field in fields)
            {
                Assert.IsNotNull(field.GetValue(model));
            }
        }

        private void testSettingsResources(LocalizationTextsLoader languageMan, AvailableLanguages language)
        {
            SettingsTextResources model = languageMan.GetSettingsTextResources(language);
            Assert.IsNotNull(model);
            FieldInfo[] fields = model.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
            foreach (var field in fields)
            {
                Assert.IsNotNull(field.GetValue(model));
            }
        }

        private void testPathSelectResources(LocalizationTextsLoader languageMan, AvailableLanguages language)
        {
            PathSelectTextResources model = languageMan.GetPathSelectResources(language);
            Assert.IsNotNull(model);
            FieldInfo[] fields = model.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
            foreach (var field in fields)
            {
                Assert.IsNotNull(field.GetValue(model));
            }
        }

        private void testSkillTreeResources(LocalizationTextsLoader languageMan, AvailableLanguages language)
        {
            SkillTreeTextResources model = languageMan.GetSkillTreeResources(language);
            Assert.IsNotNull(model);
            FieldInfo[] fields = model.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
            foreach (var field in fields)
            {
                Assert.IsNotNull(field.GetValue(model));
            }
        }

        private void testGunStoreResources(LocalizationTextsLoader languageMan, AvailableLanguages language)
        {
            GunShopTextResources model = languageMan.GetGunStoreTextResources(language);
            Assert.IsNotNull(model);
            FieldInfo[] fields = model.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
            foreach (var field in fields)
            {
                Assert.IsNotNull(field.GetValue(model));
            }
        }
        
        private void testBountyBoardTextResources(LocalizationTextsLoader languageMan, AvailableLanguages language)
        {
            BountyBoardTextResources model = languageMan.GetBountyBoardTextResources(language);
            Assert.IsNotNull(model);
            checkFieldsNull(model);
        }

        private void testGunsTextResources(LocalizationTextsLoader languageMan, AvailableLanguages language)
        {
            GunsTextResources model = languageMan.GetGunsTextResources(language);
            Assert.IsNotNull(model);
            checkFieldsNull(model);
        }

        private void testLoadingScreenTextResources(LocalizationTextsLoader languageMan, AvailableLanguages language)
        {
            LoadingScreenTextResources model = languageMan.GetLoadingScreenTextResources(language);
            Assert.IsNotNull(model);
            checkFieldsNull(model);
        }
    }
}
