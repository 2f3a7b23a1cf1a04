// Job 41 (localization): the language announced at start and a missing chapter file (the first commit's NUnit
// LanguageResourcesLoadTest runs beside these, built by this project).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using GALDEVIO.Localization;
using TMPro;
using UnityEngine;
using Xunit;

public class LocalizationTests : IDisposable
{
    public LocalizationTests() { Engine.Reset(); }
    public void Dispose() { Engine.Reset(); }

    [Fact]
    public void LanguageManagerAnnouncesEnglishAndMainMenuFillsItsTexts()
    {
        MainMenuLocalizationController menu = null;
        Engine.Build(() =>
        {
            new GameObject("MasterSystemHub") { tag = "MasterSystemHub" }.AddComponent<MasterSystemHub>();
            menu = new GameObject("MainMenu").AddComponent<MainMenuLocalizationController>();
            foreach (var f in typeof(MainMenuLocalizationController).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(f => f.FieldType == typeof(TMP_Text)))
            {
                var label = new GameObject(f.Name);
                label.transform.SetParent(menu.transform);
                f.SetValue(menu, label.AddComponent<TextMeshProUGUI>());
            }
            new GameObject("LanguageManager").AddComponent<LanguageManager>(); // last, so the others have subscribed (B3)
        });
        int errors = Engine.ExceptionCount;
        Engine.Run(2);

        Assert.Equal(errors, Engine.ExceptionCount);
        Assert.Equal(AvailableLanguages.ENGLISH_GB, LanguageManager.instance.GetCurrentLanguage);
        string file = Path.Combine(AppContext.BaseDirectory, "Resources/Localization/ENGLISH_GB/MainMenuTextResources.ENGLISH_GB.json");
        var json = JsonDocument.Parse(File.ReadAllText(file)).RootElement;
        var startGame = (TMP_Text)typeof(MainMenuLocalizationController).GetField("startGameText", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu);
        Assert.Equal(json.GetProperty("StartGameText").GetString(), startGame.text);
        Assert.Equal("Start game", startGame.text);
    }

    [Fact]
    public void MissingChapterFileThrowsFileNotFound()
    {
        var loader = new LocalizationTextsLoader();
        // Chapter 10 and Driftwood 5 (scene tag 115) have no files: the chapter getters throw FileNotFoundException.
        Assert.Throws<FileNotFoundException>(() => loader.GetSubtitlesTextResources(AvailableLanguages.ENGLISH_GB, 10));
        Assert.Throws<FileNotFoundException>(() => loader.GetChapterDialoguesModel(AvailableLanguages.ENGLISH_GB, 115));
        Assert.Throws<FileNotFoundException>(() => loader.GetSpeechBubblesModel(AvailableLanguages.ENGLISH_GB, 10));
        Assert.NotNull(loader.GetSubtitlesTextResources(AvailableLanguages.ENGLISH_GB, 9));
    }
}
