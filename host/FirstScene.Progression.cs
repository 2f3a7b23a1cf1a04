// The first scene's progression screens under the gameplay UI hub: the pre-level screen (character
// screen, path select, skill tree, gun select), the memento screen and the gun shop, with the assets they show: the path and
// gun sprite maps.
using System;
using System.Linq;
using System.Reflection;
using GALDEVIO.Localization;
using GALDEVIO.UI;
using GALDEVIO.UI.Gunshop;
using GALDEVIO.UI.Memento;
using GALDEVIO.UI.Memento.Details;
using GALDEVIO.UI.PreLevel;
using GALDEVIO.UI.PreLevel.CharacterScreen;
using GALDEVIO.UI.PreLevel.GunSelect;
using GALDEVIO.UI.PreLevel.PathSelect;
using GALDEVIO.UI.PreLevel.SkillTree;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using static Assets;

public static partial class FirstScene
{
    static void BuildProgressionScreens(Transform parent)
    {
        // The UnlockableManager is looked up anywhere under the root, so it must already exist
        // there. Its PlayerWeapons list drives both the gun sprite map and the gun select slots,
        // so the two always cover the same guns.
        var unlockables = parent.root.GetComponentInChildren<UnlockableManager>();
        var paths = ScriptableObject.CreateInstance<JackPathSpritesMap>();
        // One map entry per SkillPath value, with the three sprites named by the value plus a
        // suffix. For example, the Good path gets "GoodPathCard", "GoodBackface" and
        // "GoodExampleCard". The one map instance is shared by the character screen, path select
        // and skill tree.
        paths.PathsSpritesMap = ((SkillControl.SkillPath[])Enum.GetValues(typeof(SkillControl.SkillPath))).Select(p => new JackPathSpritesMap.JackPathSpriteMap
        { PathType = p, PathSprite = Sprite(p + "PathCard"), SkillCardBackfaceSprite = Sprite(p + "Backface"), SkillCardExampleSprite = Sprite(p + "ExampleCard") }).ToArray();
        var gunSprites = ScriptableObject.CreateInstance<GunSpritesMap>();
        // One pair per player weapon, with the sprite looked up under the weapon's own tag.
        gunSprites.WeaponSprites = unlockables.PlayerWeapons.Select(w => new GunSpritesMap.TagSpritePair { WeaponTag = w.Tag, WeaponSprite = Sprite(w.Tag) }).ToArray();
        // Four bar sprites, "Bar0" to "Bar3". The same array is handed to the character gun tab,
        // the gun select details and the shop attributes, so all three draw bars from one set.
        var bars = Enumerable.Range(0, 4).Select(i => Sprite("Bar" + i)).ToArray();

        // The four pre-level screens are children of the PreLevelScreen object that carries
        // PreLevelScreenManager. The memento screen and the gun shop are its siblings under the
        // same parent.
        var pre = ScreenObj("PreLevelScreen", parent);
        pre.AddComponent<PreLevelScreenManager>();
        BuildCharacterScreen(pre.transform, paths, gunSprites, bars);
        BuildPathSelect(pre.transform, paths);
        BuildSkillTree(pre.transform, paths);
        BuildGunSelect(pre.transform, unlockables.PlayerWeapons, bars);
        BuildMementoScreen(parent);
        BuildGunShop(parent, bars);
    }

    // An Animator playing a controller with the named states (the first is the default; "Name:Tag" tags a state) and
    // any-state transitions "Trigger>State".
    static Animator StatesAnim(GameObject go, string name, params string[] spec)
    {
        // Every state gets the same 0.25 length.
        var c = new RuntimeAnimatorController { name = name };
        // States are added before any transition because the transitions name their target states.
        // An entry with '>' never becomes a state, even if it also contains ':'. For example,
        // "SelectedCard:Selected" adds state SelectedCard tagged Selected.
        foreach (var s in spec.Where(s => !s.Contains('>')))
        {
            // Only the first two parts of the split are read, so "A:B:C" still makes state A
            // tagged B.
            var p = s.Split(':');
            c.AddState(p[0], 0.25f, tag: p.Length > 1 ? p[1] : null);
        }
        // For "Select>SelectedCard", the split gives ["Select", "SelectedCard"], so the trigger
        // Select leads from any state to SelectedCard.
        foreach (var t in spec.Where(s => s.Contains('>')).Select(s => s.Split('>')))
            c.AddAnyStateTransition(t[1]).WhenTrigger(t[0]);
        return Animate(go, c);
    }

    /// <summary>
    /// Each name becomes both the text object's name and, upper-cased, its third argument. For
    /// example, "AddStar" is passed "ADDSTAR".
    /// </summary>
    static TMP_Text[] Texts(Transform parent, params string[] names) => names.Select(n => Text(n, parent, n.ToUpperInvariant())).ToArray();
    // A localization controller's labels, one text object (named after its field) for each field; one text for an array field.
    static void Labels(object target, Transform parent, params string[] fields)
    {
        foreach (var f in fields)
        {
            var text = Text(f, parent);
            // Each name must match an instance field of the target's runtime type. Otherwise
            // GetField returns null and reading FieldType throws. An array-typed field receives a
            // one-element array holding the text; any other field receives the text itself.
            Set(target, f, target.GetType().GetField(f, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).FieldType.IsArray ? new[] { text } : (object)text);
        }
    }
    /// <summary>
    /// Makes count images named name plus index, starting at 0, and returns their GameObjects. For
    /// example, ("Bullet", 6) gives Bullet0 to Bullet5.
    /// </summary>
    static GameObject[] Objs(Transform parent, string name, int count) => Enumerable.Range(0, count).Select(i => Img(name + i, parent).gameObject).ToArray();
    static void OnTrigger(EventTrigger trigger, EventTriggerType type, Action action)
    {
        // Each call appends a new entry, so several callbacks for the same event type can sit on
        // one trigger.
        var entry = new EventTrigger.Entry { eventID = type };
        // The event data passed to the callback is discarded, so the action takes no arguments.
        entry.callback.AddListener(_ => action());
        trigger.triggers.Add(entry);
    }
    // An image drawn with the skew material its SkewHelper clones.
    static Image SkewImg(string name, Transform parent)
    {
        var img = Img(name, parent);
        // Each call builds its own Material instance.
        img.material = new Material(new Shader("UI/Skew")) { name = "Skew" };
        img.gameObject.AddComponent<SkewHelper>();
        return img;
    }

    // ---- pre-level screen ----

    // Two tabs: the primary gun (0) and the skill path (1). Mouse: hover selects a tab, click confirms it.
    static void BuildCharacterScreen(Transform parent, JackPathSpritesMap paths, GunSpritesMap gunSprites, Sprite[] bars)
    {
        var go = ScreenObj("CharacterScreen", parent);
        // The tab animator lives on the screen object itself. It starts in GunTabFocused, and the
        // FocusGun/FocusPath triggers switch it from any state.
        StatesAnim(go, "CharacterTabs", "GunTabFocused", "PathTabFocused", "FocusGun>GunTabFocused", "FocusPath>PathTabFocused");
        var screen = go.AddComponent<CharacterScreenController>();
        Button Tab(string name, int id)
        {
            // Each tab is a Button with an EventTrigger. Hovering passes the button, selecting
            // passes the tab id (0 or 1), and clicking confirms on the screen controller.
            var tab = UI(name, go.transform, typeof(Image), typeof(Button), typeof(EventTrigger));
            var button = tab.GetComponent<Button>();
            var trigger = tab.GetComponent<EventTrigger>();
            OnTrigger(trigger, EventTriggerType.PointerEnter, () => screen.OnPointerEnter(button));
            OnTrigger(trigger, EventTriggerType.Select, () => screen.OnTabSelected(id));
            OnTrigger(trigger, EventTriggerType.PointerClick, screen.OnTabConfirm);
            return button;
        }
        screen.GunTabButton = Tab("GunTab", 0);
        screen.SkillTabButton = Tab("PathTab", 1);

        // The gun tab's widgets are created inside the gun tab button. Their controller,
        // PreLevelGunTab, sits on the screen object rather than on the button.
        var gun = screen.GunTabButton.transform;
        var gunTab = go.AddComponent<PreLevelGunTab>();
        Set(gunTab, "gunSpritesMap", gunSprites);
        Set(gunTab, "gunImg", Img("Gun", gun));
        Set(gunTab, "weaponNameText", Text("GunName", gun));
        Set(gunTab, "powerBarImg", Img("PowerBar", gun));
        Set(gunTab, "accurancyBarImg", Img("AccuracyBar", gun));
        Set(gunTab, "weightBarImg", Img("WeightBar", gun));
        // Six bullet objects, Bullet0 to Bullet5.
        Set(gunTab, "bulletGOs", Objs(gun, "Bullet", 6));
        Set(gunTab, "barSprites", bars);

        // The path tab mirrors the gun tab: its widgets sit under the path tab button, and
        // PreLevelPathTab sits on the screen object.
        var path = screen.SkillTabButton.transform;
        var pathTab = go.AddComponent<PreLevelPathTab>();
        // The unassigned stars container holds the Count text, so it can be shown or hidden as one
        // object.
        var stars = UI("UnassignedStars", path);
        Set(pathTab, "jackPathSpriteMap", paths);
        Set(pathTab, "pathCardImg", Img("PathCard", path));
        Set(pathTab, "unassignedStartText", Text("Count", stars.transform));
        Set(pathTab, "unassignedStarsContentGO", stars);
        Set(pathTab, "activeStarSprite", Sprite("ActiveStar"));
        Set(pathTab, "inactiveStarSprite", Sprite("InactiveStar"));
        Set(pathTab, "skillLevelNumberText", Text("SkillLevelNumber", path));
        Set(pathTab, "pathNameText", Text("PathName", path));
        Set(pathTab, "subheadingText", Text("Subheading", path));
        Set(pathTab, "descriptionText", Text("Description", path));
        // Four simple skill cards, SkillCard1 to SkillCard4. Each has a Card image, a Lock image
        // and a Stars container with exactly two star images.
        Set(pathTab, "skillCards", Enumerable.Range(1, 4).Select(i =>
        {
            var card = UI("SkillCard" + i, path).AddComponent<SimpleSkillCard>();
            var starsGO = UI("Stars", card.transform);
            Set(card, "cardImg", Img("Card", card.transform));
            Set(card, "starsContentGO", starsGO);
            Set(card, "lockContentGO", Img("Lock", card.transform).gameObject);
            Set(card, "starImgs", new[] { Img("Star1", starsGO.transform), Img("Star2", starsGO.transform) });
            return card;
        }).ToArray());

        // The label texts are created directly under the character screen. Array fields such as
        // selectTexts each get a single text.
        Labels(go.AddComponent<CharacterScreenLocalizationController>(), go.transform, "jacksPathText", "jacksRevolverText", "chamberSizeText",
            "powerText", "accurancyText", "weightText", "skillLevelText", "selectTexts", "inspectTexts", "confirmTexts", "quitTexts", "backTexts");
    }

    // Three path cards; the cards are paired with the paths in reverse order (Ugly, Bad, Good).
    static void BuildPathSelect(Transform parent, JackPathSpritesMap paths)
    {
        var go = ScreenObj("PathSelectScreen", parent);
        // The screen controller gets the example card and backface card images, both placed
        // directly on the screen object.
        var screen = go.AddComponent<PathSelectScreenConroller>();
        Set(screen, "pathExampleCardImg", Img("ExampleCard", go.transform));
        Set(screen, "pathBackfaceCardImg", Img("BackfaceCard", go.transform));
        Set(screen, "pathSpritesMap", paths);
        // Three cards, PathCard0 to PathCard2, each with its own animator. Each starts Idle and
        // moves from any state to SelectedCard or DeselectedCard on the Select or Deselect
        // trigger. The SelectedCard and DeselectedCard states are tagged Selected and Deselected.
        for (int i = 0; i < 3; i++)
        {
            var card = UI("PathCard" + i, go.transform, typeof(Image), typeof(Button), typeof(EventTrigger));
            StatesAnim(card, "PathCard", "Idle", "SelectedCard:Selected", "DeselectedCard:Deselected", "Select>SelectedCard", "Deselect>DeselectedCard");
            // PathCardController draws into the card's own Image component, not a child image.
            Set(card.AddComponent<PathCardController>(), "pathImg", card.GetComponent<Image>());
        }
        var details = go.AddComponent<DetailsTab>();
        var cards = UI("SpecialCards", go.transform);
        // The SpecialCards animator starts Idle, and its SpecialCardsAnim state has no transitions
        // set here.
        Set(details, "skillCardsAnim", StatesAnim(cards, "SpecialCards", "Idle", "SpecialCardsAnim"));
        Set(details, "backfaceSkillCardImg", Img("SkillBackface", cards.transform));
        Set(details, "skillCardImg", Img("SkillCard", cards.transform));
        Set(details, "jackPathSpritesMap", paths);

        Labels(go.AddComponent<PathSelectLocalizationController>(), go.transform, "choosePathTitleText", "signatureSkillText", "skillCardNameText",
            "skillCardDescriptionText", "pathNameText", "pathSubheadingText", "pathDesriptionText", "selectTexts", "inspectTexts");
    }

    // Four skill cards (by skill Order); the mouse hovers a card, confirm adds a star to it.
    static void BuildSkillTree(Transform parent, JackPathSpritesMap paths)
    {
        // All the skill tree controllers are components on the single screen object. Their widgets
        // are children of it.
        var go = ScreenObj("SkillTreeScreen", parent);
        Set(go.AddComponent<SkillTreeScreenController>(), "jacksPathSpriteMap", paths);
        var loc = go.AddComponent<SkillTreeLocalizationController>();
        var dynamic = go.AddComponent<SkillTreeDynamicTextsLocalization>();
        var manager = go.AddComponent<SkillCardsManager>();
        var details = go.AddComponent<SkillTreeCardDetailsController>();
        var remaining = go.AddComponent<SkillTreeRemainingStarsController>();
        var bigCard = go.AddComponent<SkillTreeBigCardController>();
        var tipsCtrl = go.AddComponent<SkillTreeButtonTipsController>();

        var hover = UI("CardHover", go.transform);
        Set(manager, "cardHoverAnim", StatesAnim(hover, "CardHover", "Idle", "BloodHoverEnablingAnim"));
        // Four cards, SkillCard1 to SkillCard4, each with a Button and an EventTrigger but no
        // Image of its own. The card animator starts in BackfaceCardEnabledState.
        Set(manager, "allSkillCards", Enumerable.Range(1, 4).Select(i =>
        {
            var card = UI("SkillCard" + i, go.transform, typeof(Button), typeof(EventTrigger));
            StatesAnim(card, "SkillCard", "BackfaceCardEnabledState", "CardState");
            var c = card.AddComponent<SkillCardUIController>();
            // Two stars per card. ActiveStarState and ActivateStarAnim both carry the tag Active,
            // so a tag check reports a star as active both while it animates and after it settles.
            Set(c, "cardStarAnims", Enumerable.Range(1, 2).Select(s => StatesAnim(UI("Star" + s, card.transform), "Star",
                "InactiveStarState", "ActiveStarState:Active", "ActivateStarAnim:Active")).ToArray());
            // Gold, Normal and Backface are three skew images stacked on each card, and each gets
            // its own skew material.
            Set(c, "goldVariationImg", SkewImg("Gold", card.transform));
            Set(c, "normalVariationImg", SkewImg("Normal", card.transform));
            Set(c, "backfaceVariationImg", SkewImg("Backface", card.transform));
            return c;
        }).ToArray());

        // The details panel is split four ways: small and big tabs, each in an unlocked and a
        // locked version. Each tab gets a CanvasGroup through Group.
        var smallUnlocked = UI("SmallTabUnlocked", go.transform);
        var bigUnlocked = UI("BigTabUnlocked", go.transform);
        var smallLocked = UI("SmallTabLocked", go.transform);
        var bigLocked = UI("BigTabLocked", go.transform);
        Set(details, "unlockedSmallTabContentCanvasGroup", Group(smallUnlocked, false));
        Set(details, "unlockedBigContentCanvasGroup", Group(bigUnlocked, false));
        Set(details, "lockedSmallTabContentCanvasGroup", Group(smallLocked, false));
        Set(details, "lockedBigTabContentCanvasGroup", Group(bigLocked, false));
        // The level stars container sits in the locked big tab and holds one Star image.
        var levelStars = UI("LevelStars", bigLocked.transform);
        Img("Star", levelStars.transform);
        Set(details, "levelStarsParentTran", levelStars.transform);
        // The card title, skill type and description texts are given both to the details
        // controller and to the dynamic localization further down. Both components therefore write
        // to the same objects.
        var cardTitle = Text("CardTitle", smallUnlocked.transform);
        var skillType = Text("SkillType", smallUnlocked.transform);
        Set(details, "cardTitleText", cardTitle);
        Set(details, "skillTypeText", skillType);
        var description = Text("Description", bigUnlocked.transform);
        Set(details, "descriptionText", description);
        // The second rank's title and details go under Rank2, which is also handed over as
        // Rank2DescriptionParent. The second rank can then be shown or hidden as one object.
        var rank2 = UI("Rank2", bigUnlocked.transform);
        var rankTexts = new[] { Text("Rank1Title", bigUnlocked.transform, "RANK"), Text("Rank2Title", rank2.transform, "RANK") };
        var rankDetails = new[] { Text("Rank1Details", bigUnlocked.transform), Text("Rank2Details", rank2.transform) };
        // One animator per rank details text. Each starts in RankDetailsDisabled and has no
        // transitions set here.
        Set(details, "starDetailsTextsAnims", rankDetails.Select(r => StatesAnim(r.gameObject, "RankDetails", "RankDetailsDisabled", "RankDetailsEnablingAnim", "RankDetailsEnabledState")).ToArray());
        Set(details, "starsAnims", Enumerable.Range(1, 2).Select(s => StatesAnim(UI("RankStar" + s, bigUnlocked.transform), "RankStar", "DisabledState", "EnablingAnim", "ActiveStarState")).ToArray());
        // The blood cost block holds its "BLOOD COST" title and a Drops container with one Drop
        // image.
        var bloodCost = UI("BloodCost", bigUnlocked.transform);
        var bloodCostText = Text("BloodCostTitle", bloodCost.transform, "BLOOD COST");
        var drops = UI("Drops", bloodCost.transform);
        Img("Drop", drops.transform);
        Set(details, "bloodDropsParentTran", drops.transform);
        Set(details, "bloodCostContentGO", bloodCost);
        Set(details, "Rank2DescriptionParent", rank2.transform);
        Set(details, "Rank1SecondStarParent", Img("Rank1SecondStar", bigUnlocked.transform));
        var lockedText = Text("Locked", bigLocked.transform, "LOCKED");

        // The remaining stars counter is the Count text inside RemainingStars. The separate
        // RemainingStar animator has a single Idle state.
        var stars = UI("RemainingStars", go.transform);
        Text("Count", stars.transform);
        Set(remaining, "remainingStarsGO", stars);
        Set(remaining, "remainingStarAnimator", StatesAnim(UI("RemainingStar", go.transform), "RemainingStar", "Idle"));
        Set(bigCard, "bigCardImg", Img("BigCard", go.transform));

        // The tips come back in the given order: 0 Select, 1 AddStar, 2 Back. The indexes below
        // rely on that order.
        var tips = Texts(UI("ButtonTips", go.transform).transform, "Select", "AddStar", "Back");
        // The AddStar tip is handed both to the tips controller, with the gray/white colours
        // below, and to the localization controller as addStarTexts.
        Set(tipsCtrl, "addStarConditionTexts", new[] { tips[1] });
        Set(tipsCtrl, "disabledColor", Color.gray);
        Set(tipsCtrl, "enabledColor", Color.white);
        Set(loc, "selectTexts", new[] { tips[0] }); Set(loc, "addStarTexts", new[] { tips[1] }); Set(loc, "backTexts", new[] { tips[2] });
        Set(loc, "bloodCostText", bloodCostText); Set(loc, "lockedText", lockedText); Set(loc, "rankTexts", rankTexts);
        Set(dynamic, "screenTitleText", Text("Title", go.transform));
        Set(dynamic, "pathSubtitleText", Text("PathSubtitle", go.transform));
        Set(dynamic, "pathDescriptionText", Text("PathDescription", go.transform));
        Set(dynamic, "cardTitleText", cardTitle);
        Set(dynamic, "cardDetailsText", description);
        Set(dynamic, "cardTypeText", skillType);
        // rankDetails[0] and rankDetails[1] are the Rank1Details and Rank2Details texts, mapped to
        // rank0Text and rank1Text.
        Set(dynamic, "rank0Text", rankDetails[0]);
        Set(dynamic, "rank1Text", rankDetails[1]);
    }

    // One row of guns, one slot per gun the player can own; the mouse focuses a gun, a click equips an owned one.
    static void BuildGunSelect(Transform parent, WeaponBase[] guns, Sprite[] bars)
    {
        var go = ScreenObj("GunSelectScreen", parent);
        var screen = go.AddComponent<GunSelectScreenController>();
        var selection = go.AddComponent<GunsSelectionController>();
        // One slot per gun, named by the weapon tag, in the order of the guns array. Each slot
        // animator starts Unfocused and moves between Focused and Unfocused on the Focus/Unfocus
        // triggers.
        var slots = guns.Select(w =>
        {
            var slot = UI(w.Tag, go.transform, typeof(Image), typeof(Button), typeof(EventTrigger));
            StatesAnim(slot, "SelectableGun", "Unfocused", "Focused", "Focus>Focused", "Unfocus>Unfocused");
            var gun = slot.AddComponent<SelectableGun>();
            // The active and inactive gun images are passed the tag and the tag plus "Inactive" as
            // their third argument.
            Set(gun, "gunImg", Img("Gun", slot.transform, w.Tag));
            Set(gun, "gunInactiveImg", Img("GunInactive", slot.transform, w.Tag + "Inactive"));
            Set(gun, "gunTag", w.Tag);
            // Each lambda captures its own weapon parameter. A click sends that slot's tag to the
            // screen controller, and hovering sends it to the selection controller.
            slot.GetComponent<Button>().onClick.AddListener(() => screen.onGunClick(w.Tag));
            OnTrigger(slot.GetComponent<EventTrigger>(), EventTriggerType.PointerEnter, () => selection.SelectGun(w.Tag));
            return gun;
        }).ToArray();
        // GunsNavigation is a non-public nested type, so it is found and built by reflection.
        // Activator is called with true so a non-public constructor can be used. If the type is
        // missing, CreateInstance throws.
        var rowType = typeof(GunsSelectionController).GetNestedType("GunsNavigation", BindingFlags.NonPublic);
        var row = Activator.CreateInstance(rowType, true);
        Set(row, "RowSelectableGuns", slots);
        // The array is created with the nested type as its element type, so it can be assigned to
        // a field declared as an array of that type. Here it holds exactly one row containing
        // every slot.
        var rows = Array.CreateInstance(rowType, 1);
        rows.SetValue(row, 0);
        Set(selection, "gunsRows", rows);

        var details = go.AddComponent<GunDetailsTab>();
        var tab = UI("GunDetails", go.transform).transform;
        Set(details, "powerBarImg", Img("PowerBar", tab));
        Set(details, "accurancyBarImg", Img("AccuracyBar", tab));
        Set(details, "weightBarImg", Img("WeightBar", tab));
        Set(details, "bulletGOs", Objs(tab, "Bullet", 6));
        Set(details, "barSprites", bars);
        Set(details, "weaponNameText", Text("GunName", tab));
        Set(details, "gunDescriptionText", Text("GunDescription", tab));
        Set(details, "gunCiteText", Text("GunCite", tab));

        // The labels go under the GunDetails tab, not directly under the screen.
        Labels(go.AddComponent<GunSelectScreenLocalizationController>(), tab, "jacksRevolverText", "ChamberSizeText", "PowerText", "AccurancyText",
            "WeightText", "SelectText", "EquipText", "BackText");
    }

    // ---- memento screen: the grid of mementos, a memento's details, the legendary gun's pieces ----

    static void BuildMementoScreen(Transform parent)
    {
        var go = ScreenObj("MementoScreen", parent);
        go.AddComponent<MementoScreenLocalizationController>();
        go.AddComponent<MementoScreenController>();
        // One grid button per tag, in the order of
        // MementoScreenController.CollectibleTagsSequence. The same tags, in the same order, build
        // the tag-to-sprite mapping for the details subscreen.
        var tags = MementoScreenController.CollectibleTagsSequence;

        var gridScreen = ScreenObj("Mementos", go.transform);
        var grid = UI("Grid", gridScreen.transform);
        foreach (var tag in tags)
        {
            // Each memento button is named by its tag and gets the shared button animator and a
            // ScreenButtonControllerBase.
            var button = UI(tag, grid.transform, typeof(Image), typeof(Button), typeof(EventTrigger));
            Animate(button, ButtonController());
            button.AddComponent<ScreenButtonControllerBase>();
        }
        Set(grid.AddComponent<MementoButtonsGridManager>(), "itemRowsCount", 6);
        // The cast requires the Title text to be a TextMeshProUGUI; any other TMP_Text would throw
        // here.
        Set(gridScreen.AddComponent<MementoSubscreenController>(), "TitleText", (TextMeshProUGUI)Text("Title", gridScreen.transform));

        var detailsGO = ScreenObj("Details", go.transform);
        var details = detailsGO.AddComponent<DetailsSubscreenController>();
        var reader = detailsGO.AddComponent<DetailsReaderComponent>();
        // The reader plays through its own AudioSource on the details object.
        reader.ReadingSource = detailsGO.AddComponent<AudioSource>();
        Set(details, "readersComponent", reader);
        Set(details, "mementoImg", Img("Memento", detailsGO.transform));
        // Each tag's sprite is looked up under the tag itself.
        Set(details, "tagSpriteMementoMapping", tags.Select(t => new DetailsSubscreenController.TagSpriteMapping { Tag = t, Sprite = Sprite(t) }).ToArray());
        var tips = detailsGO.AddComponent<DetailsSubscreenButtonTips>();
        Set(tips, "readButtonTipGOs", new[] { Text("Read", detailsGO.transform, "READ").gameObject });
        Set(tips, "stopButtonTipGOs", new[] { Text("Stop", detailsGO.transform, "STOP").gameObject });
        var scrolling = detailsGO.AddComponent<DetailsSubscreenScrollingController>();
        var viewport = UI("Viewport", detailsGO.transform);
        var content = UI("Content", viewport.transform);
        // A scroll step of 20.
        Set(scrolling, "scrollStepValue", 20f);
        Set(scrolling, "collectibleTitleText", Text("Title", content.transform));
        Set(scrolling, "collectibleSubtitleText", Text("Subtitle", content.transform));
        Set(scrolling, "collectibleDescriptionText", Text("Description", content.transform));
        // Both casts require the Viewport and Content objects to carry a RectTransform.
        Set(scrolling, "textViewportRectTran", (RectTransform)viewport.transform);
        Set(scrolling, "viewportTextContentRectTran", (RectTransform)content.transform);
        UI("Scrollbar", detailsGO.transform, typeof(Slider));

        var gunGO = ScreenObj("LegendaryGun", go.transform);
        // The legendary gun is shown as six pieces, EldoradoPiece0 to EldoradoPiece5.
        Set(gunGO.AddComponent<LegendaryGunSubscreenController>(), "gunPartGOs", Objs(gunGO.transform, "EldoradoPiece", 6));
    }

    // ---- gun shop: one page per gun (the shop's stock first), its attributes and price, the money the player has ----

    static void BuildGunShop(Transform parent, Sprite[] bars)
    {
        var go = ScreenObj("GunShopScreen", parent);
        // The localization controller subscribes first: it loads the gun texts on GunShopEnterEvent before the screen shows a gun.
        var loc = go.AddComponent<GunShopLocalizationController>();
        var shop = go.AddComponent<GunShopScreenController>();
        Set(shop, "currentMoneyValueText", Text("Money", go.transform));
        // Three status tabs: purchased, out of stock and not enough money. Each gets a Text child
        // further down, which the localization controller fills.
        var purchased = UI("Purchased", go.transform);
        var outOfStock = UI("OutOfStock", go.transform);
        var notEnough = UI("NotEnoughMoney", go.transform);
        Set(shop, "purchasedTabGO", purchased);
        Set(shop, "outOfStockTabGO", outOfStock);
        Set(shop, "notEnoughMoneyTabGO", notEnough);

        var guns = UI("Guns", go.transform);
        // The gun pages scroll as a HorizontalScrollSnap on Guns, with its Pagination object
        // placed beside Guns under the screen.
        var scroll = guns.AddComponent<HorizontalScrollSnap>();
        scroll.Pagination = UI("Pagination", go.transform);
        // Each gun page is built from this prefab: an Image, a GunItem, and an animator that
        // starts Hidden and moves from any state on the FadeIn/FadeOut triggers.
        var item = Engine.CreatePrefab("GunItem");
        item.AddComponent<Image>();
        StatesAnim(item, "GunItem", "Hidden", "Shown", "FadeIn>Shown", "FadeOut>Hidden");
        item.AddComponent<GunItem>();
        Set(guns.AddComponent<WeaponsScrollManager>(), "gunItemPrefab", item);

        var attributes = UI("Attributes", go.transform);
        var a = attributes.AddComponent<GunAttributesController>();
        // Six bullets, Bullet0 to Bullet5, plus the three bar fills, which draw from the shared
        // bar sprites.
        Set(a, "bulletGOs", Objs(attributes.transform, "Bullet", 6));
        Set(a, "powerBarFillImg", Img("PowerBar", attributes.transform));
        Set(a, "accurancyBarFillImg", Img("AccuracyBar", attributes.transform));
        Set(a, "weightBarFillImg", Img("WeightBar", attributes.transform));
        Set(a, "prizeValueText", Text("PriceValue", attributes.transform));
        Set(a, "freeMoneyValueText", Text("FreeValue", attributes.transform));
        Set(a, "barFillSprites", bars);

        // Sergio's SkeletonGraphic sits on a child also named "Guns". It is a different object
        // from the shop's Guns scroller because it has a different parent.
        var sergio = UI("Sergio", go.transform);
        UI("Guns", sergio.transform, typeof(SkeletonGraphic));
        sergio.AddComponent<SergioAnimController>();

        // The gun texts are created under the screen, while the attribute labels go under
        // Attributes next to their values.
        Labels(loc, go.transform, "gunNameText", "gunDescriptionText", "gunCiteText", "gunStoreText");
        Labels(loc, attributes.transform, "chamberSizeText", "powerText", "accurancyText", "weightText", "prizeText", "youHaveText", "freeText");
        Set(loc, "alreadyPurchasedText", Text("Text", purchased.transform));
        Set(loc, "outOfStockText", Text("Text", outOfStock.transform));
        Set(loc, "notEnoughMoneyText", Text("Text", notEnough.transform));
        // The shared button tips are found by name (two of each: keyboard and controller).
        foreach (var tips in new[] { "KeyboardTips", "ControllerTips" })
            Texts(UI(tips, go.transform).transform, "SelectText", "BuyText", "ExitText");
    }
}
