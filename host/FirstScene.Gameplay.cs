// The first scene's gameplay UI hub: the HUD (main HUD with the four character HUDs, timers, objectives), the action wheel,
// the pause screen and the defeat screen. The hub's other screens are built in their own files: the progression screens (pre-level,
// memento, gun shop), the story screens (bounty board, dead-or-alive, dialogue) and the battle screens (triumph, tutorial, banners).
using System.Linq;
using GALDEVIO.Localization;
using GALDEVIO.UI;
using GALDEVIO.UI.Objectives;
using GALDEVIO.UI.RadialMenu;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Assets;

public static partial class FirstScene
{
    static GameplayUIHub BuildGameplayUI(Transform ui)
    {
        var go = UI("GameplayUI", ui);
        Group(go, false);
        var hub = go.AddComponent<GameplayUIHub>();
        Set(hub, "hudController", BuildHUD(go.transform));
        Set(hub, "radialMenuController", BuildRadialMenu(go.transform));
        BuildPause(go.transform);
        BuildDefeat(go.transform);
        BuildProgressionScreens(go.transform);
        BuildStoryScreens(go.transform);
        BuildBattleScreens(go.transform);
        return hub;
    }

    static HUDScreenController BuildHUD(Transform parent)
    {
        var go = UI("HUD", parent);
        var hud = go.AddComponent<HUDScreenController>();
        var borders = UI("ScreenBorders", go.transform);
        var bordersController = new RuntimeAnimatorController { name = "ScreenBorders" };
        bordersController.AddState("NarrowBorders", 0.5f);
        bordersController.AddState("WideBorders", 0.5f);
        bordersController.AddAnyStateTransition("WideBorders").WhenTrigger("WidenBorders");
        bordersController.AddAnyStateTransition("NarrowBorders").WhenTrigger("NarrowBorders");
        Set(hud, "screenBordersAnim", Animate(borders, bordersController));
        Set(hud, "fadingInStep", 0.1f);
        Set(hud, "fadingOutStep", 0.1f);

        var main = UI("MainHUD", go.transform, typeof(Chronos.Timeline));
        Group(main, false);
        var mainHUD = main.AddComponent<MainHUDController>();
        Set(mainHUD, "hudFlashDelay", 3f);
        Set(mainHUD, "jacksHUD", SpecificHUD(main.transform, PlayerActor.HUDType.Jack));
        Set(mainHUD, "aceHUD", SpecificHUD(main.transform, PlayerActor.HUDType.Ace));
        Set(mainHUD, "queenHUD", SpecificHUD(main.transform, PlayerActor.HUDType.Queen));
        Set(mainHUD, "eldoradoHUD", SpecificHUD(main.transform, PlayerActor.HUDType.Eldorado));
        Set(hud, "mainHUD", mainHUD);

        var arena = UI("BattleArenaHUD", go.transform);
        Set(hud, "battleArenaHUDCanvasGroup", Group(arena, false));
        Set(hud, "battleBottomPanelCanvasGroup", Group(UI("BattleBottomPanel", go.transform), false));
        var timersGO = UI("Timers", arena.transform);
        var timers = timersGO.AddComponent<TimersController>();
        foreach (var (field, text, name) in new[] { ("reinforcementsAnim", "reinforcementsCountText", "Reinforcements"), ("turnsCounterAnim", "timeLeftCountText", "TurnsCounter") })
        {
            var timer = UI(name, timersGO.transform);
            Set(timers, field, Animate(timer, Switch("Timer", "TimerDisabledAnim", "Disabled", "TimerEnabledAnim", "Enabled", "Enable", "Disable")));
            Set(timers, text, Text("Count", timer.transform));
            timer.SetActive(false);
        }
        Set(hud, "timersController", timers);

        var objectivesGO = UI("Objectives", arena.transform);
        Animate(objectivesGO, Switch("Objectives", "TimerDisabledAnim", "Disabled", "ObjectivesEnabledAnim", "Enabled", "Enable", "Disable"));
        objectivesGO.AddComponent<ObjectivesLocalizationController>();
        var objectives = objectivesGO.AddComponent<ObjectivesController>();
        var item = Engine.CreatePrefab("ObjectiveItem");
        Set(item.AddComponent<ObjectiveItem>(), "objectiveText", Text("Text", item.transform));
        Set(objectives, "textItemsParentTran", UI("Items", objectivesGO.transform).transform);
        Set(objectives, "textItem", item);
        return hud;
    }

    // One character's HUD: health bar with dividers, blood (mana) points and the gun cylinder.
    static SpecificHUDHub SpecificHUD(Transform parent, PlayerActor.HUDType type)
    {
        var go = UI(type + "HUD", parent);
        var group = Group(go);
        group.alpha = 0f;
        var bar = UI("HealthBar", go.transform);
        var mask = UI("HealthMask", bar.transform);
        mask.transform.localPosition = new Vector3(100f, 0f, 0f);
        var fill = UI("HealthFill", mask.transform);
        var dividers = UI("Dividers", bar.transform);
        var mana = UI("Mana", go.transform);
        for (int i = 0; i < 6; i++)
        {
            var point = UI("ManaPoint" + i, mana.transform);
            Img("Empty", point.transform);
            Img("Full", point.transform);
        }
        var cylinder = UI("GunCylinder", go.transform);
        var bullets = Enumerable.Range(0, 6).Select(i => Img("Bullet" + i, cylinder.transform).gameObject).ToArray();

        var health = go.AddComponent<HealthController>();
        Set(health, "healthMaskRectTran", (RectTransform)mask.transform);
        Set(health, "healthFillRectTran", (RectTransform)fill.transform);
        Set(health, "dividersTran", dividers.transform);
        health.DividerPrefab = Engine.CreatePrefab("HealthDivider", typeof(Image)).transform;
        Set(go.AddComponent<ManaPointsController>(), "manaContentTran", mana.transform);
        var cyl = go.AddComponent<BulletsCylinderController>();
        Set(cyl, "gunCylinderGOTran", cylinder.transform);
        Set(cyl, "bulletGOs", bullets);
        var hub = go.AddComponent<SpecificHUDHub>();
        hub.HUDType = type;
        return hub;
    }

    static RadialMenuController BuildRadialMenu(Transform parent)
    {
        var go = UI("RadialMenu", parent);
        var view = go.AddComponent<RadialMenuView>();
        var toggler = go.AddComponent<RadialMenuToggler>();
        var radial = go.AddComponent<RadialMenuController>();
        Set(radial, "rotationSmoothTime", 0.1f);
        Set(radial, "maxPerspectiveRotation", 10f);

        var content = UI("Content", go.transform);
        var item = Engine.CreatePrefab("RadialMenuItem");
        UI("BloodHover", item.transform);
        Img("Icon", item.transform);
        var itemAnim = new RuntimeAnimatorController { name = "RadialMenuItem" };
        itemAnim.AddState("RadialMenuItemIdle", 0.3f);
        itemAnim.AddState("RadialMenuItemEnabling", 0.3f);
        itemAnim.AddState("RadialMenuItemFocused", 0.2f, tag: "Focused");
        itemAnim.AddTransition("RadialMenuItemEnabling", "RadialMenuItemIdle").AtExitTime(1f);
        itemAnim.AddAnyStateTransition("RadialMenuItemFocused").WhenTrigger("Focus");
        itemAnim.AddTransition("RadialMenuItemFocused", "RadialMenuItemIdle").WhenTrigger("DisableFocus");
        Animate(item, itemAnim);
        item.AddComponent<RadialMenuItem>();
        Set(view, "itemsDistanceFromCenter", 200f);
        Set(view, "itemPrefabGO", item);
        Set(view, "itemsParentTran", UI("Items", content.transform).transform);
        Set(view, "selectorTran", UI("Selector", content.transform).transform);
        Set(view, "contentTran", content.transform);
        Set(view, "whiteSelectorOutlineImg", Img("SelectorOutline", content.transform));
        Set(view, "lightCircleImg", Img("LightCircle", content.transform));
        var texts = UI("Texts", go.transform);
        Set(view, "textsContentGO", texts);
        Set(view, "freeActionTabGO", UI("FreeAction", texts.transform));
        Set(view, "actionNameText", Text("ActionName", texts.transform));
        Set(view, "descriptionText", Text("Description", texts.transform));
        Set(view, "damageText", Text("Damage", texts.transform));
        Set(view, "noAmmoTabGO", UI("NoAmmo", texts.transform));
        BloodTabController BloodTab(string name)
        {
            var tab = UI(name, texts.transform);
            for (int i = 0; i < 3; i++) Img("Blood" + i, tab.transform);
            return tab.AddComponent<BloodTabController>();
        }
        Set(view, "replenishingBloodTab", BloodTab("ReplenishingBlood"));
        Set(view, "notEnoughBloodTabGOs", Enumerable.Range(1, 4).Select(i => UI("NotEnoughBlood" + (PlayerActor.HUDType)i, texts.transform)).ToArray());
        Set(view, "bloodCostTabs", Enumerable.Range(1, 4).Select(i => BloodTab("BloodCost" + (PlayerActor.HUDType)i)).ToArray());
        Set(view, "timeToEnableItems", 0.3f);
        Set(view, "timeToEnableSelector", 0.2f);

        Set(toggler, "radialMenuCanvasGroup", Group(content, false));
        var underlay = UI("Underlay", go.transform);
        var underlayAnim = new RuntimeAnimatorController { name = "RadialMenuUnderlay" };
        underlayAnim.AddState("RadialMenuDisabled", 0.3f);
        underlayAnim.AddState("RadialMenuEnabling", 0.5f);
        Set(toggler, "menuUnderlayAnim", Animate(underlay, underlayAnim));
        Set(toggler, "radialMenuCamera", Obj("RadialMenuCamera", go.transform, typeof(Camera)).GetComponent<Camera>());
        Set(toggler, "timeToDisableRadial", 0.3f);
        return radial;
    }

    static void BuildPause(Transform parent)
    {
        var go = ScreenObj("PauseScreen", parent);
        var pause = go.AddComponent<PauseScreenController>();
        var title = Text("Title", go.transform, "PAUSE");
        var b = ButtonsPanel(go.transform, false,
            ("Resume", "RESUME", pause.OnResumePressed), ("CharacterScreen", "CHARACTER", pause.OnCharacterScreenPressed),
            ("Mementos", "MEMENTOS", pause.OnMementos), ("Settings", "SETTINGS", pause.OnSettings),
            ("RestartFromCheckpoint", "RESTART FROM CHECKPOINT", pause.OnRestartFromCheckpoint), ("RestartLevel", "RESTART LEVEL", pause.OnRestartLevel),
            ("ExitToMainMenu", "EXIT TO MAIN MENU", pause.OnExitToMainMenu), ("ExitToDesktop", "EXIT TO DESKTOP", pause.OnExitToDesktop));
        Set(pause, "CharacterScreenButton", b[1].GetComponent<ScreenTextButtonController>());
        var loc = go.AddComponent<PauseScreenLocalizationController>();
        loc.PauseText = title; loc.ResumeText = Label(b[0]); loc.CharacterScreenText = Label(b[1]); loc.CollectiblesText = Label(b[2]);
        loc.SettingsText = Label(b[3]); loc.RestartCheckpointText = Label(b[4]); loc.RestartLevelText = Label(b[5]);
        loc.ExitMenuText = Label(b[6]); loc.ExitToDesktopText = Label(b[7]);
    }

    static void BuildDefeat(Transform parent)
    {
        var go = ScreenObj("DefeatScreen", parent);
        var defeat = go.AddComponent<DefeatScreenController>();
        var title = Text("Defeat", go.transform, "DEFEAT");
        var killed = Text("JackKilled", go.transform);
        var quote = Text("Quote", go.transform);
        var b = ButtonsPanel(go.transform, true, ("Retry", "RETRY", defeat.OnRetryPressed), ("Restart", "RESTART", defeat.OnRestart), ("Quit", "QUIT", defeat.OnQuitToMenu));
        var loc = go.AddComponent<DefeatScreenLocalizationController>();
        Set(loc, "retryText", Label(b[0])); Set(loc, "restartText", Label(b[1])); Set(loc, "quitText", Label(b[2]));
        Set(loc, "defeatText", title); Set(loc, "jackKilledText", killed); Set(loc, "quoteText", quote);
    }
}
