// The first scene's UI: the UI root (UIControll, BlurTokenController), the loading screen, the fader, the subtitles and the
// menu hub with its screens (main menu, start game with three profile slots, chapter select, settings, confirmation).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GALDEVIO.Localization;
using GALDEVIO.UI;
using GALDEVIO.UI.ChapterSelect;
using GALDEVIO.UI.ChapterSelect.Panel;
using GALDEVIO.UI.StartGame;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using static Assets;

public static partial class FirstScene
{
    static TMP_FontAsset Font(string name) { var f = ScriptableObject.CreateInstance<TMP_FontAsset>(); f.name = name; return f; }
    static TMP_Text Label(GameObject go) => go.GetComponentInChildren<TMP_Text>();

    // A menu button as the screens' button managers expect: Image, Button, EventTrigger, Animator, a text and its controller.
    static GameObject MenuButton(Transform parent, string name, string label, UnityAction onClick, bool textController = true)
    {
        var go = UI(name, parent);
        var img = go.AddComponent<Image>();
        img.sprite = Sprite(name);
        var button = go.AddComponent<Button>();
        button.image = img;
        go.AddComponent<EventTrigger>();
        Animate(go, ButtonController());
        Text("Label", go.transform, label);
        if (textController)
        {
            var c = go.AddComponent<ScreenTextButtonController>();
            Set(c, "focusedButtonFontAsset", Font("Focused"));
            Set(c, "unfocusedButtonFontAsset", Font("Unfocused"));
        }
        if (onClick != null) button.onClick.AddListener(onClick);
        return go;
    }

    // A "Buttons" object holding the buttons and a TwoDirectionScreenButtonsManager.
    static GameObject[] ButtonsPanel(Transform parent, bool horizontal, params (string name, string label, UnityAction click)[] buttons)
    {
        var panel = UI("Buttons", parent);
        var result = buttons.Select(b => MenuButton(panel.transform, b.name, b.label, b.click)).ToArray();
        var manager = panel.AddComponent<TwoDirectionScreenButtonsManager>();
        Set(manager, "screenNavigation", horizontal ? TwoDirectionScreenButtonsManager.ScreenNavigation.HORIZONTAL : TwoDirectionScreenButtonsManager.ScreenNavigation.VERTICAL);
        return result;
    }

    // Button tips: a hidden canvas group with one text per tip.
    static CanvasGroup Tips(Transform parent, out TMP_Text[] texts, params string[] tips)
    {
        var go = UI("ButtonTips", parent);
        var group = Group(go, false);
        texts = tips.Select(t => Text(t, go.transform, t.ToUpperInvariant())).ToArray();
        return group;
    }

    static GameObject ScreenObj(string name, Transform parent)
    {
        var go = UI(name, parent);
        Group(go, false);
        return go;
    }

    static void BuildUI(Transform root, GameObject video)
    {
        var ui = UI("UI", root, typeof(Canvas));
        var control = ui.AddComponent<UIControll>();
        ui.AddComponent<BlurTokenController>();
        var loading = BuildLoadingScreen(ui.transform);
        BuildFader(ui.transform);
        BuildSubtitles(ui.transform);

        var menu = UI("MenuUI", ui.transform);
        Group(menu, false);
        var menuHub = menu.AddComponent<MenuUIHub>();
        Set(menuHub, "videoPlayer", video.GetComponent<VideoPlayer>());
        Set(menuHub, "videoCamera", video.GetComponent<Camera>());
        Set(menuHub, "loadingScreen", loading);
        BuildMainMenu(menu.transform, menuHub);
        BuildStartGame(menu.transform);
        BuildChapterSelect(menu.transform);
        BuildSettings(menu.transform);
        BuildConfirmation(menu.transform, video);

        Set(control, "loadingScreen", loading);
        Set(control, "menuUIHub", menuHub);
        Set(control, "gameplayUIHub", BuildGameplayUI(ui.transform));
    }

    static LoadingScreenController BuildLoadingScreen(Transform ui)
    {
        var go = ScreenObj("LoadingScreen", ui);
        var screen = go.AddComponent<LoadingScreenController>();
        var mappingType = typeof(LoadingScreenController).GetNestedType("LoadingScreensMapping", BindingFlags.NonPublic);
        var tags = PlayerProfileScript.CHAPTER_TAGS;
        var mapping = Array.CreateInstance(mappingType, tags.Length);
        for (int i = 0; i < tags.Length; i++)
        {
            var m = Activator.CreateInstance(mappingType, true);
            Set(m, "SceneName", tags[i]);
            Set(m, "SceneLoadingSprite", Sprite("Loading " + tags[i]));
            mapping.SetValue(m, i);
        }
        Set(screen, "loadingScreensMapping", mapping);
        Set(screen, "backgroundImg", Img("Background", go.transform));
        Set(screen, "chapterText", Text("Chapter", go.transform));
        Set(screen, "chapterNameText", Text("ChapterName", go.transform));
        var tipTitle = Text("TipTitle", go.transform);
        var tipDetails = Text("TipDetails", go.transform);
        var spinner = UI("Spinner", go.transform);
        Set(screen, "spinnerCanvasGroup", Group(spinner, false));
        var spin = new RuntimeAnimatorController { name = "Spinner" };
        spin.AddState("Spin", 1f, loop: true);
        Set(screen, "spinnerAnim", Animate(spinner, spin));
        Set(screen, "buttonTipsCanvasGroup", Tips(go.transform, out _, "Continue"));
        var bar = UI("Progressbar", go.transform);
        var filler = UI("Filler", bar.transform);
        var progress = bar.AddComponent<LoadingScreenProgressbar>();
        Set(progress, "unloadingProgressFraction", 0.3f);
        Set(progress, "fillerTran", filler.transform);
        var loc = go.AddComponent<LoadingScreenLocalizationCTRL>();
        Set(loc, "tipTitleText", tipTitle);
        Set(loc, "tipDetailsText", tipDetails);
        return screen;
    }

    static void BuildFader(Transform ui)
    {
        var go = UI("Fader", ui);
        var img = Img("FaderImg", go.transform);
        img.color = Color.black;
        var fader = go.AddComponent<FaderController>();
        Set(fader, "fadingTime", 0.5f);
        Set(fader, "faderImgCanvasGroup", Group(img.gameObject, false));
    }

    static void BuildSubtitles(Transform ui)
    {
        var go = ScreenObj("Subtitles", ui);
        var underlay = Img("Underlay", go.transform);
        var layout = underlay.gameObject.AddComponent<LayoutElement>();
        var text = Text("SubtitlesText", go.transform);
        Group(text.gameObject);
        var subtitles = go.AddComponent<SubtitlesController>();
        Set(subtitles, "underlayExtraVerticalOverlap", 10f);
        Set(subtitles, "underlayExtraHorizontalOverlap", 20f);
        Set(subtitles, "subtitlesText", text);
        Set(subtitles, "subtitlesUnderlayImgRectTran", (RectTransform)underlay.transform);
        Set(subtitles, "subtitlesUnderlayLayoutElement", layout);
    }

    static void BuildMainMenu(Transform menu, MenuUIHub hub)
    {
        var go = ScreenObj("MainMenuScreen", menu);
        var anim = Animate(go, Panel("DisabledPanel", "EnabledMainMenuPanelState", "DisableFocus", "FirstFocus", "SecondFocus", "ThirdFocus", "FourthFocus", "FifthFocus"));
        var screen = go.AddComponent<MainMenuScreenController>();
        var tips = Tips(go.transform, out var tipTexts, "Select", "Confirm");
        var padTips = UI("ControllerTips", tips.transform);
        var keyTips = UI("KeyboardTips", tips.transform);
        padTips.SetActive(false);
        Set(screen, "buttonTipsCanvasGroup", tips);
        Set(screen, "controllerButtonTipsGO", padTips);
        Set(screen, "keyboardButtonTipsGO", keyTips);
        Set(screen, "panelContentAnim", anim);
        // Cinematics and Credits have no handler in the game's code.
        var b = ButtonsPanel(go.transform, false, ("StartGame", "START GAME", screen.OnStartGameClicked), ("Settings", "SETTINGS", screen.OnSettingsClicked),
            ("Cinematics", "CINEMATICS", null), ("Credits", "CREDITS", null), ("Quit", "QUIT", hub.QuitGame));
        var loc = go.AddComponent<MainMenuLocalizationController>();
        Set(loc, "startGameText", Label(b[0])); Set(loc, "settingsText", Label(b[1])); Set(loc, "cinematicsText", Label(b[2]));
        Set(loc, "creditsText", Label(b[3])); Set(loc, "quitText", Label(b[4]));
        Set(loc, "selectText", tipTexts[0]); Set(loc, "confirmText", tipTexts[1]);
    }

    static void BuildStartGame(Transform menu)
    {
        var go = ScreenObj("StartGameScreen", menu);
        var anim = Animate(go, Panel("DisabledPanelState", "EnabledPanelState", "DisableFocus", "FirstFocus", "SecondFocus", "ThirdFocus"));
        var screen = go.AddComponent<StartGameScreenController>();
        Set(screen, "pathSpriteMiniaturesMapping", ((SkillControl.SkillPath[])Enum.GetValues(typeof(SkillControl.SkillPath)))
            .Select(p => new StartGameScreenController.PathSpriteMapping { Path = p, PathSprite = Sprite(p + "Path") }).ToArray());
        var tips = Tips(go.transform, out var tipTexts, "Confirm", "Delete", "Back", "Select");
        Set(screen, "buttonTipsCanvasGroup", tips);
        Set(screen, "panelContentAnim", anim);
        var title = Text("SelectProfile", go.transform, "SELECT PROFILE");
        var legendary = new List<TMP_Text>(); var start = new List<TMP_Text>(); var mementos = new List<TMP_Text>();
        for (int i = 0; i < 3; i++)
        {
            // Slots are numbered from the top (StartGameScreenController sorts them by height).
            var slot = MenuButton(go.transform, "Slot" + i, "", null, false);
            slot.transform.localPosition = new Vector3(-300f, 200f - 200f * i, 0f);
            var empty = UI("EmptySlot", slot.transform);
            Text("Empty", empty.transform, "EMPTY SLOT");
            var used = UI("UsedSlot", slot.transform);
            var chapter = Text("ChapterName", used.transform);
            var time = Text("Playtime", used.transform);
            legendary.Add(Text("LegendaryGun", used.transform, "LEGENDARY GUN"));
            var gunCount = Text("LegendaryGunCount", used.transform);
            mementos.Add(Text("Mementos", used.transform, "MEMENTOS"));
            var mementoCount = Text("MementosCount", used.transform);
            var path = Img("Path", used.transform);
            used.SetActive(false);
            var slotButton = slot.AddComponent<StartGameScreenButtonController>();
            Set(slotButton, "emptySlotContentGO", empty); Set(slotButton, "usedSlotContentGO", used);
            Set(slotButton, "chapterNameText", chapter); Set(slotButton, "profileTimeText", time);
            Set(slotButton, "legendaryGunCountText", gunCount); Set(slotButton, "mementosCountText", mementoCount);
            Set(slotButton, "pathMiniatureImg", path);

            var right = UI("RightSide", slot.transform);
            Animate(right, Switch("RightSide", "DisabledState", "Disabled", "EnabledState", "Enabled", "Enable", "Disable"));
            var side = right.AddComponent<RightSideContentController>();
            Set(side, "buttonTipsCanvasGroup", Tips(right.transform, out _, "Confirm", "Delete", "Back"));
            var b = ButtonsPanel(right.transform, false, ("StartGame", "START GAME", screen.OnContinueClicked), ("ChapterSelect", "CHAPTER SELECT", screen.OpenChapterSelect));
            start.Add(Label(b[0]));
        }
        var loc = go.AddComponent<StartGameLocalizationController>();
        Set(loc, "selectProfileText", title);
        Set(loc, "legendaryGunTexts", legendary.ToArray()); Set(loc, "startGameTexts", start.ToArray()); Set(loc, "mementosTexts", mementos.ToArray());
        Set(loc, "confirmText", tipTexts[0]); Set(loc, "deleteText", tipTexts[1]); Set(loc, "backText", tipTexts[2]); Set(loc, "selectText", tipTexts[3]);
    }

    static void BuildChapterSelect(Transform menu)
    {
        var go = ScreenObj("ChapterSelectScreen", menu);
        Animate(go, Panel("DisabledPanelState", "EnabledPanelState"));
        var screen = go.AddComponent<ChapterSelectScreenController>();
        Set(screen, "buttonTipsCanvasGroup", Tips(go.transform, out _, "Select", "Confirm", "Back"));
        Set(screen, "lockedColor", Color.gray);
        Set(screen, "unlockedFontAsset", Font("Unlocked"));
        Set(screen, "lockedFontAsset", Font("Locked"));
        var list = UI("Chapters", go.transform);
        var buttons = PlayerProfileScript.CHAPTER_TAGS.Select(t => MenuButton(list.transform, t, t.ToUpperInvariant(), null)).ToArray();
        var manager = list.AddComponent<ChapterSelectButtonsManager>();
        Set(manager, "unfocusedButtonFontAsset", Font("Unfocused"));
        Set(manager, "focusedButtonFontAsset", Font("Focused"));
        Set(screen, "buttonTextPairs", buttons.Select(b => new ChapterSelectScreenController.ButtonTextPair { button = b.GetComponent<Button>(), text = Label(b) }).ToArray());

        // The right-hand panel: the hovered chapter's name, counts, characters met and arenas fought.
        var info = UI("ChapterInfo", go.transform);
        var chapterName = Text("ChapterName", info.transform);
        var guns = Text("LegendaryGunsCount", info.transform);
        var mementos = Text("MementosCount", info.transform);
        var characters = UI("Characters", info.transform, typeof(LayoutElement));
        var arenas = UI("BattleArenas", info.transform);
        var characterItem = Engine.CreatePrefab("CharacterItem");
        var ci = (Name: Text("Name", characterItem.transform), State: Text("State", characterItem.transform));
        Set(characterItem.AddComponent<ChapterSelectPanelCharacterItem>(), "characterNameText", ci.Name);
        Set(characterItem.GetComponent<ChapterSelectPanelCharacterItem>(), "characterStateText", ci.State);
        var arenaItem = Engine.CreatePrefab("BattleArenaItem");
        var an = Text("Name", arenaItem.transform); var score = Text("Score", arenaItem.transform);
        var drops = Enumerable.Range(0, 3).Select(i => Img("BloodDrop" + i, arenaItem.transform)).ToArray();
        var ai = arenaItem.AddComponent<ChapterSelectPanelBattleArenaItem>();
        Set(ai, "battleArenaNameText", an); Set(ai, "battleArenaScoreText", score); Set(ai, "bloodDropImgs", drops);
        Set(ai, "activeBloodDropSprite", Sprite("BloodDropActive")); Set(ai, "inactiveBloodDropSprite", Sprite("BloodDropInactive"));
        go.AddComponent<ChapterSelectLocalizationController>();
        var panel = go.AddComponent<ChapterSelectPanelController>();
        Set(panel, "chapterNameText", chapterName); Set(panel, "legendaryGunsCountText", guns); Set(panel, "mementosCountText", mementos);
        Set(panel, "characterItemPrefabGO", characterItem); Set(panel, "battleArenaItemPrefabGO", arenaItem);
        Set(panel, "charactersContentTran", characters.transform); Set(panel, "battleArenasContentTran", arenas.transform);
    }

    enum SettingKind { List, Toggle, Bar }

    // A settings tab: the tab (Animator, name text) and its element (the ISetting and the control that changes it).
    static TMP_Text SettingTab(Transform column, string title, Type setting, SettingKind kind)
    {
        var tab = UI(setting.Name + "Tab", column);
        Animate(tab, Switch("SettingTab", "NormalState", "", "EnabledState", "", "Enable", "Disable", 0.2f));
        var name = Text("Name", tab.transform, title);
        var element = UI(setting.Name, tab.transform);
        switch (kind)
        {
            case SettingKind.List:
                Text("Value", element.transform);
                UI("LeftButton", element.transform, typeof(Image), typeof(Button));
                UI("RightButton", element.transform, typeof(Image), typeof(Button));
                element.AddComponent(setting);
                element.AddComponent<ListableSettingController>();
                break;
            case SettingKind.Toggle:
                Text("Value", element.transform, "Off");
                Img("FillImg", element.transform);
                element.AddComponent<UnityEngine.UI.Toggle>();
                element.AddComponent(setting);
                element.AddComponent<ToggleController>();
                break;
            default:
                for (int i = 0; i < 10; i++)
                {
                    Img("BarTileFillImg", element.transform).gameObject.SetActive(false);
                    if (i < 9) Img("BarDividerImg", element.transform);
                }
                Img("EmptyFillGO", element.transform);
                element.AddComponent(setting);
                element.AddComponent<BarFillingController>();
                break;
        }
        return name;
    }

    static void BuildSettings(Transform menu)
    {
        var go = ScreenObj("SettingsScreen", menu);
        Animate(go, Panel("DisabledSettingsPanel", "EnabledSettingsPanel"));
        go.AddComponent<SettingsScreenController>();
        var tips = go.AddComponent<SettingsButtonTipsController>();
        var tipsRoot = UI("ButtonTips", go.transform);
        var navigation = UI("Navigation", tipsRoot.transform);
        var nav = new[] { "Select", "Confirm", "Back" }.Select(t => Text(t, navigation.transform, t.ToUpperInvariant())).ToArray();
        var adjustment = UI("Adjustment", tipsRoot.transform);
        var adj = new[] { "Change", "Adjust", "Back" }.Select(t => Text(t, adjustment.transform, t.ToUpperInvariant())).ToArray();
        Set(tips, "buttonTipsForAdjustmentGOs", new[] { adjustment });
        Set(tips, "buttonTipsForNavigationGOs", new[] { navigation });
        var title = Text("Title", go.transform, "SETTINGS");
        // The left column ends with the voice volume (SettingsScreenController splits the columns there).
        var left = UI("LeftColumn", go.transform).transform;
        var texts = new Dictionary<string, TMP_Text>
        {
            ["resolutionText"] = SettingTab(left, "RESOLUTION", typeof(ResolutionSetting), SettingKind.List),
            ["fullscreenText"] = SettingTab(left, "FULLSCREEN", typeof(FullScreenSetting), SettingKind.Toggle),
            ["borderlessText"] = SettingTab(left, "BORDERLESS", typeof(BorderlessSetting), SettingKind.Toggle),
            ["vSyncText"] = SettingTab(left, "VSYNC", typeof(VSyncSetting), SettingKind.Toggle),
            ["brightnessText"] = SettingTab(left, "BRIGHTNESS", typeof(BrightnessSetting), SettingKind.Bar),
            ["sfxVolumeText"] = SettingTab(left, "SFX VOLUME", typeof(SfxVolumeSetting), SettingKind.Bar),
            ["musicVolumeText"] = SettingTab(left, "MUSIC VOLUME", typeof(MusicVolumeSetting), SettingKind.Bar),
            ["voiceVolumeText"] = SettingTab(left, "VOICE VOLUME", typeof(VoiceVolumeSetting), SettingKind.Bar),
        };
        var right = UI("RightColumn", go.transform).transform;
        texts["languageText"] = SettingTab(right, "LANGUAGE", typeof(LanguageSetting), SettingKind.List);
        texts["subtitlesText"] = SettingTab(right, "SUBTITLES", typeof(SubtitlesSetting), SettingKind.Toggle);
        texts["tutorialsText"] = SettingTab(right, "TUTORIALS", typeof(TutorialsSetting), SettingKind.Toggle);
        texts["vibrationText"] = SettingTab(right, "VIBRATION", typeof(VibrationSetting), SettingKind.Toggle);
        texts["invertYAxisText"] = SettingTab(right, "INVERT Y AXIS", typeof(InvertYAxisSetting), SettingKind.Toggle);
        // Remapping has no code in the game: only its labels.
        texts["remapControllerText"] = Text("RemapController", right, "REMAP CONTROLLER");
        texts["remapKeyboardText"] = Text("RemapKeyboard", right, "REMAP KEYBOARD");
        var loc = go.AddComponent<SettingsLocalizationController>();
        Set(loc, "settingsText", title);
        foreach (var kv in texts) Set(loc, kv.Key, kv.Value);
        Set(loc, "selectTexts", new[] { nav[0] }); Set(loc, "confirmTexts", new[] { nav[1] }); Set(loc, "backTexts", new[] { nav[2], adj[2] });
        Set(loc, "changeTexts", new[] { adj[0] }); Set(loc, "adjustTexts", new[] { adj[1] });
    }

    static void BuildConfirmation(Transform menu, GameObject video)
    {
        var go = ScreenObj("ConfirmationMessage", menu);
        var screen = go.AddComponent<ConfirmationMessageController>();
        Set(screen, "buttonTipsCanvasGroup", Tips(go.transform, out _, "Select", "Confirm"));
        Set(screen, "videoCamBlur", video.GetComponent<Colorful.GaussianBlur>());
        var question = Text("MainQuestion", go.transform, "ARE YOU SURE?");
        var sub = Text("Subquestion", go.transform);
        var b = ButtonsPanel(go.transform, true, ("Yes", "YES", screen.OnYesButtonClick), ("No", "NO", screen.OnNoButtonClick));
        var loc = go.AddComponent<ConfirmationMessageLocalizationController>();
        Set(loc, "yesText", Label(b[0])); Set(loc, "noText", Label(b[1]));
        Set(loc, "mainQuestionText", question); Set(loc, "subquestionText", sub);
    }
}
