// Progression: the pre-level screen, the skill tree, the character screen, the memento screen
// and the gun shop, driven by the player's keys through the first scene (FirstScene) and a chapter built as its scene would be.
using System;
using System.Linq;
using GALDEVIO;
using GALDEVIO.UI;
using GALDEVIO.UI.Memento;
using GALDEVIO.UI.PreLevel;
using GALDEVIO.UI.PreLevel.GunSelect;
using GALDEVIO.UI.PreLevel.SkillTree;
using TMPro;
using UnityEngine;
using Xunit;
using static TestSetup;

public class ProgressionJobTests : JobTests
{
    readonly int exceptions = Engine.ExceptionCount;

    static void Keys(string key) => Press(key, 16);
    static PlayerProfileScript Profile => GameControl.Instance.CurrentProfile;
    static PlayerProfileScript Slot0 => GameControl.Instance.AllProfiles[0];
    static GUIControl.GameViewMode View => GameControl.Instance.ViewMode;
    static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
    static T Gun<T>(string tag) where T : WeaponBase => (T)UnlockableManager.Instance.PlayerWeapons.First(w => w.Tag == tag);
    static SkillBase Skill(string tag) => UnlockableManager.Instance.AllSkills.First(s => s.Tag == tag);
    static bool Shown(Component screen) => screen.GetComponent<CanvasGroup>().alpha > 0.5f;
    static string TextOf(Component screen, string name) => screen.GetComponentsInChildren<TMP_Text>(true).First(t => t.name == name).text;

    // "Chapter 1" as its scene would hold it: a LevelInfo with its entry checkpoint at (0, 0) on a floor, and the job's objects. Boots, lets
    // `profile` set up the saved profile of slot 0, then starts it from the main menu (Start game, slot 0, Start game).
    static void NewGame(bool preLevel, Action profile = null, Action<LevelInfo> level = null)
    {
        RegisterChapter(Vector3.zero, info =>
        {
            info.LaunchPreLevelScr = preLevel;
            level?.Invoke(info);
        });
        FirstScene.Boot();
        profile?.Invoke();
        StartOnSlot();
        Engine.Run(400);
    }

    [Fact]
    public void PreLevelScreenOpensOnTheLevel_GunSelectEquipsAnOwnedGun_PathSelectOpensTheSkillTree()
    {
        NewGame(true, () => { Slot0.WeaponsOwned["Shotgun"] = true; Slot0.AquiredSkillPoints = 1; });
        var character = Find<CharacterScreenController>();
        Assert.Equal(GUIControl.GameViewMode.PreLevelScreen, View);
        Assert.True(Shown(character));

        Keys("Return");                                   // the gun tab
        var gunSelect = Find<GunSelectScreenController>();
        Assert.True(Shown(gunSelect) && !Shown(character));
        var owned = gunSelect.GetComponentsInChildren<SelectableGun>().Where(g => g.IsFocusable).Select(g => g.GetWeapon.Tag);
        Assert.Equal(new[] { "Six_Shooter", "Shotgun" }, owned);
        Keys("RightArrow"); Keys("Return");
        Assert.Same(Gun<ColtWeapon>("Shotgun"), GameControl.Instance.Player.WeaponControls.PrimaryWeapon);
        Assert.True(Shown(character) && !Shown(gunSelect));

        Keys("Escape");
        Assert.Equal(GUIControl.GameViewMode.InGameFree, View);
        Assert.False(Shown(Find<PreLevelScreenManager>()));

        // No path yet and a star to spend: F2 opens the path select; Right moves from the Good card to the Bad one.
        Keys("F2");
        var paths = Find<PathSelectScreenConroller>();
        Assert.True(Shown(paths));
        Assert.Equal("Signature skill", TextOf(paths, "signatureSkillText"));
        Keys("RightArrow"); Keys("Return");
        var tree = Find<SkillTreeScreenController>();
        Assert.True(Shown(tree) && !Shown(paths));
        Assert.Equal(SkillControl.SkillPath.Bad, tree.SkillPath);
        Assert.Equal("The Bad", TextOf(tree, "Title"));
        Assert.Equal(exceptions, Engine.ExceptionCount);
    }

    [Fact]
    public void AStarRaisesTheHoveredSkill_RecordsItInTheLearningCurve_NoStarLeftAddsNothing()
    {
        NewGame(false, () => Slot0.SelectedPath = SkillControl.SkillPath.Good, level =>
        {
            // A star at the entry checkpoint, taken as the player arrives there (the checkpoint passes AddStarsToPlayerEvent up).
            var star = new GameObject("Star");
            star.transform.SetParent(level.EntryCheckPoint.transform);
            star.AddComponent<AddSkillPointTrigger>();
            star.AddComponent<BoxCollider2D>().isTrigger = true;
            star.AddComponent<AreaEnterExitTrigger>();
        });
        var updates = Listen();
        Assert.Equal(1, Profile.AquiredSkillPoints);
        Keys("F2"); Keys("RightArrow"); Keys("Return");   // character screen, the path tab, its skill tree
        var tree = Find<SkillTreeScreenController>();
        Assert.True(Shown(tree));
        Assert.Equal(SkillControl.SkillPath.Good, tree.SkillPath);

        Keys("Return");                                    // the first card has the focus
        var piercing = Skill("PiercingShot");
        Assert.Equal(SkillBase.SkillLevel.LevelOne, piercing.CurrentLevel);
        var pair = Assert.Single(Profile.GoodLearningCurve);
        Assert.Equal(("PiercingShot", 1), (pair.SkillTag, pair.Level));
        Assert.Equal(SkillControl.SkillPath.Good, Profile.SelectedPath);
        var update = Assert.Single(updates.Of<RequestSkillsEventContext>("UpdateSkillDataEvent"));
        Assert.Equal((1, 0), (update.AssignedStars, update.UnassignedStars));
        Assert.False(tree.transform.Find("RemainingStars").gameObject.activeSelf);

        // No star left: neither the same skill nor another one gains a level.
        Keys("RightArrow"); Keys("Return");
        Keys("LeftArrow"); Keys("Return");
        Assert.Equal(SkillBase.SkillLevel.NotLearned, Skill("RicochetShot").CurrentLevel);
        Assert.Equal(SkillBase.SkillLevel.LevelOne, piercing.CurrentLevel);
        Assert.Single(Profile.GoodLearningCurve);
        Assert.Single(updates.Of<RequestSkillsEventContext>("UpdateSkillDataEvent"));
        Assert.Equal(exceptions, Engine.ExceptionCount);
    }

    [Fact]
    public void PauseMenusCharacterButtonShowsTheSkillsAndTheGun()
    {
        NewGame(false, () =>
        {
            Slot0.SelectedPath = SkillControl.SkillPath.Ugly; Slot0.AquiredSkillPoints = 3;
            Slot0.SkillsLevel["HoneyBomb"] = SkillBase.SkillLevel.LevelTwo;
        });
        Keys("Escape");
        Assert.Equal(GUIControl.GameViewMode.PauseMenu, View);
        Keys("UpArrow"); Keys("DownArrow"); Keys("Return");     // Resume, Character
        var character = Find<CharacterScreenController>();
        Assert.True(Shown(character));
        Assert.Equal(GUIControl.GameViewMode.PreLevelScreen, View);

        // RequestSkillsEvent: the Ugly path, 2 stars assigned (Honey Bomb at level two), 1 left; WeaponInfoRequestEvent: the Colt.
        Assert.Equal("The Ugly", TextOf(character, "PathName"));
        Assert.Equal("Jack follows the ugly path.", TextOf(character, "Description"));
        Assert.Equal("2", TextOf(character, "SkillLevelNumber"));
        Assert.Equal("1", TextOf(character, "Count"));
        var honeyBomb = character.transform.Find("PathTab/SkillCard1");
        Assert.Equal(new[] { "ActiveStar", "ActiveStar" }, honeyBomb.Find("Stars").GetComponentsInChildren<UnityEngine.UI.Image>().Select(i => i.sprite.name));
        Assert.Equal("HoneyBomb2", honeyBomb.Find("Card").GetComponent<UnityEngine.UI.Image>().sprite.name);
        Assert.Equal("Colt", TextOf(character, "GunName"));

        Keys("Escape");
        Assert.False(Shown(character));
        Assert.Equal(GUIControl.GameViewMode.InGameFree, View);
        Assert.Equal(exceptions, Engine.ExceptionCount);
    }

    [Fact]
    public void MementoScreenFromThePauseMenu_InspectingRaisesTheEvent_FShowsTheLegendaryGun()
    {
        NewGame(false, () => { Slot0.AddTag("CH1-dreamcatcher"); Slot0.AddTag("EldoradoPiece000"); });
        var inspected = Listen();
        Keys("Escape");
        Keys("UpArrow"); Keys("DownArrow"); Keys("DownArrow"); Keys("Return");   // Resume, Character (disabled), Mementos
        var screen = Find<MementoScreenController>();
        Assert.Equal(GUIControl.GameViewMode.Memento, View);
        var grid = screen.GetComponentInChildren<MementoSubscreenController>();
        Assert.True(Shown(screen) && Shown(grid));

        Keys("RightArrow");                               // the one memento found
        Assert.Equal("Dreamcatcher", TextOf(grid, "Title"));
        Keys("Return");
        var details = screen.GetComponentInChildren<DetailsSubscreenController>();
        Assert.True(Shown(details) && !Shown(grid));
        Assert.Equal("CH1-dreamcatcher", Assert.Single(inspected.Of<TagEventContext>("OnMementoInspectedEvent")).Tags.Single());
        Assert.Equal("Dreamcatcher", TextOf(details, "Title"));

        Keys("Escape"); Keys("F");
        var gun = screen.GetComponentInChildren<LegendaryGunSubscreenController>();
        Assert.True(Shown(gun) && !Shown(grid));
        Assert.Equal(new[] { "EldoradoPiece0" }, gun.GetComponentsInChildren<Transform>().Where(t => t.name.StartsWith("EldoradoPiece")).Select(t => t.name));

        Keys("Escape"); Keys("Escape");                   // back to the grid, then out to the pause menu
        Assert.False(Shown(screen));
        Assert.Equal(GUIControl.GameViewMode.PauseMenu, View);
        Assert.Equal(exceptions, Engine.ExceptionCount);
    }

    [Fact]
    public void GunShopSellsAnAffordableGun_NotOneTooDear()
    {
        NewGame(false, null, level =>
        {
            var shop = new GameObject("GunShop");
            shop.transform.SetParent(level.transform);
            var hub = shop.AddComponent<GunShopEntrySystemHub>();
            hub.AvailableGuns = new[] { Gun<ColtWeapon>("Shotgun"), Gun<ColtWeapon>("Eldorado") };
            hub.PurchaseTag = "Bought_At_Smokemeister";
            // The shop's counter at the entry checkpoint, where the player arrives: E there opens the shop.
            var counter = new GameObject("Counter");
            counter.transform.SetParent(shop.transform);
            counter.AddComponent<BoxCollider2D>().isTrigger = true;
            counter.AddComponent<AreaEnterExitTrigger>();
            counter.AddComponent<InteractObjectControl>();
        });
        var money = Listen();
        Keys("E"); Engine.Run(60);
        var screen = Find<GunShopScreenController>();
        Assert.Equal(GUIControl.GameViewMode.GunShop, View);
        Assert.True(Shown(screen));
        Assert.Equal("$ 25", TextOf(screen, "Money"));
        Assert.Equal("Shotgun", screen.CurrentColtWeapon.Tag);

        Keys("D");                                        // the Eldorado costs 60: not bought
        var eldorado = Gun<ColtWeapon>("Eldorado");
        Assert.Same(eldorado, screen.CurrentColtWeapon);
        Keys("Space");
        Assert.False(eldorado.Purchased);
        Assert.True(screen.transform.Find("NotEnoughMoney").gameObject.activeSelf);
        Assert.Equal(0, money.Count("OnMoneyValueChangedEvent"));

        Keys("A"); Keys("Space");                         // the shotgun costs 20
        var shotgun = Gun<ColtWeapon>("Shotgun");
        Assert.True(shotgun.Purchased);
        Assert.True(Profile.WeaponsOwned["Shotgun"]);
        Assert.Contains("Shotgun", Profile.Tags);
        Assert.Contains("Bought_At_Smokemeister", Profile.Tags);
        Assert.Equal(5, Profile.MoneyAmount);
        Assert.Equal(5, Assert.Single(money.Of<OnMoneyValueChangedEventContext>("OnMoneyValueChangedEvent")).CurrentMoneyValue);
        Assert.Equal("$ 5", TextOf(screen, "Money"));
        Assert.True(screen.transform.Find("Purchased").gameObject.activeSelf);

        Keys("Escape");
        Assert.False(Shown(screen));
        Assert.Equal(GUIControl.GameViewMode.InGameFree, View);
        Assert.Equal(exceptions, Engine.ExceptionCount);
    }
}
