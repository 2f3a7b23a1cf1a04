// The first scene's arena parts. Under the gameplay UI hub: the triumph (summary) screen, the battle tutorial, the battle
// banners (the "GUNFIGHT" title whose animation brings the HUD back, turn and enemy-action banners) and the selected-action
// button tips with the hold-to-end-turn circle; animation events stand where the scene's clips call the screens' methods.
// Also the dynamite stick the dynamite weapon throws.
using System;
using System.Linq;
using System.Reflection;
using GALDEVIO.Localization;
using GALDEVIO.UI;
using GALDEVIO.UI.Banners;
using GALDEVIO.UI.TriumphScreen;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Assets;

public static partial class FirstScene
{
    static void BuildBattleScreens(Transform parent)
    {
        BuildTriumph(parent);
        BuildTutorial(parent);
        BuildBattleBanners(parent);
        BuildEndTurnTips(parent);
    }

    // The thrown stick: flies and bounces by its force solver until it rests, burns for its turns, then blows up (area damage).
    static GameObject DynamiteStick()
    {
        var stick = Engine.CreatePrefab("DynamiteStick");
        stick.AddComponent<Chronos.Timeline>().globalClockKey = "DynamicObjects";
        stick.AddComponent<BoxCollider2D>().size = new Vector2(0.3f, 0.3f);
        var force = stick.AddComponent<ForceSolver>();
        force.UseFractionedRebound = true;
        stick.AddComponent<MoveForceSolvedObject>();
        var ammo = stick.AddComponent<ThrowableExplosiveAmmo>();
        ammo.ammoType = Ammo.DamageType.Explosion;
        ammo.Force = force;
        var explosion = Obj("Explosion", stick.transform);
        ammo.ExplosionAnimation = explosion.AddComponent<SkeletonAnimation>();
        ammo.ExplosionAnimation.skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
        ammo.ExplosionSoundSource = stick.AddComponent<AudioSource>();
        stick.AddComponent<BattleArenaAreaDamager>().DamageType = Ammo.DamageType.Explosion;
        return stick;
    }

    // An instance of a serialized class nested (privately) in owner, with its fields set.
    static object Nested(Type owner, string type, params (string field, object value)[] fields)
    {
        var o = Activator.CreateInstance(owner.GetNestedType(type, BindingFlags.Public | BindingFlags.NonPublic), true);
        foreach (var (f, v) in fields) Set(o, f, v);
        return o;
    }
    static Array NestedArray(Type owner, string type, object[] items)
    {
        var a = Array.CreateInstance(owner.GetNestedType(type, BindingFlags.Public | BindingFlags.NonPublic), items.Length);
        for (int i = 0; i < items.Length; i++) a.SetValue(items[i], i);
        return a;
    }
    // A clip whose animation event calls function on the Animator's object at time.
    static AnimationClip ClipWithEvent(string name, float length, string function, float time)
    {
        var clip = new AnimationClip(name, length);
        clip.AddEvent(new AnimationEvent { functionName = function, time = time });
        return clip;
    }

    static void BuildTriumph(Transform parent)
    {
        var go = ScreenObj("TriumphScreen", parent);
        var anim = new RuntimeAnimatorController { name = "TriumphScreen" };
        anim.AddState("TriumphDisabledAnim", 0.25f, tag: "Disabled");
        // The enabling clip reveals the score table at its end (StartEnablingTableItems).
        anim.AddState("TriumphEnabledAnim", ClipWithEvent("TriumphEnabling", 0.5f, "StartEnablingTableItems", 0.5f), "Enabled");
        anim.AddTransition("TriumphDisabledAnim", "TriumphEnabledAnim").WhenTrigger("Enable");
        anim.AddTransition("TriumphEnabledAnim", "TriumphDisabledAnim").WhenTrigger("Disable");
        Animate(go, anim);
        var triumph = go.AddComponent<TriumphScreenController>();

        var title = Text("Triumph", go.transform, "TRIUMPH");
        var encounter = Text("EncounterType", go.transform);
        var table = UI("Table", go.transform);
        string[] rows = { "PistolDamage", "MeleeDamage", "ExplosiveDamage", "SkillDamage", "BloodGained", "HealthLost", "TurnsTaken" };
        var pairs = rows.Select(r =>
        {
            var row = UI(r, table.transform);
            Group(row);
            Text("Name", row.transform, r);
            var count = Text("Count", row.transform);
            var score = Text("Score", row.transform);
            row.AddComponent<TableItemController>();
            return (row, pair: Nested(typeof(TriumphScreenDataController), "TextsPair", ("CountText", count), ("ScoreText", score)));
        }).ToArray();
        var totalLabel = Text("TotalScoreLabel", go.transform);
        var total = Text("TotalScore", go.transform);
        var bloodLabel = Text("BloodLabel", go.transform);
        var drops = UI("BloodDrops", go.transform);
        var dropsAnim = new RuntimeAnimatorController { name = "BloodDrops" };
        dropsAnim.AddState("NoDrops", 0.25f);
        dropsAnim.AddParameter("DropsCount", AnimatorControllerParameterType.Int);
        var b = ButtonsPanel(go.transform, true, ("Continue", "CONTINUE", triumph.OnContinuePressed));
        triumph.DefaultButton = b[0].GetComponent<ScreenButtonControllerBase>();

        var data = go.AddComponent<TriumphScreenDataController>();
        for (int i = 0; i < rows.Length; i++)
            Set(data, char.ToLowerInvariant(rows[i][0]) + rows[i].Substring(1) + "TextPair", pairs[i].pair);
        Set(data, "totalScoreAmmountText", total);
        var animation = go.AddComponent<TriumphScreenAnimationController>();
        Set(animation, "timeToPrepareBackground", 0.5f);
        Set(animation, "tableItemsAlphaStep", 8f);
        Set(animation, "bloodDropsAnim", Animate(drops, dropsAnim));
        Set(animation, "tableItemsCanvasGroups", pairs.Select(p => p.row.GetComponent<CanvasGroup>()).ToArray());
        var loc = go.AddComponent<TriumphScreenLocalizationController>();
        Set(loc, "triumphText", title); Set(loc, "encounterTypeText", encounter); Set(loc, "totalScoreText", totalLabel);
        Set(loc, "bloodText", bloodLabel); Set(loc, "pistolDamageText", Label(pairs[0].row));
        Set(loc, "meleeDamageText", Label(pairs[1].row)); Set(loc, "explosiveDamageText", Label(pairs[2].row));
    }

    // One panel per tutorial step, each with its keyboard and controller hint pictures.
    static void BuildTutorial(Transform parent)
    {
        var go = UI("Tutorial", parent);
        var tutorial = go.AddComponent<TutorialController>();
        var steps = Enum.GetValues(typeof(BattleArenaInputController.BattleArenaTutorialState)).Cast<BattleArenaInputController.BattleArenaTutorialState>()
            .Where(s => s != BattleArenaInputController.BattleArenaTutorialState.Empty && s != BattleArenaInputController.BattleArenaTutorialState.TutorialEnd);
        var items = steps.Select(s =>
        {
            var panel = UI("Tutorial" + s, go.transform);
            Group(panel, false);
            var item = panel.AddComponent<TutorialItem>();
            Set(item, "keyboardTutorialImage", Img("Keyboard", panel.transform, "Tutorial" + s + "Keyboard"));
            Set(item, "controllerTutorialImage", Img("Controller", panel.transform, "Tutorial" + s + "Controller"));
            return Nested(typeof(TutorialController), "TutorialItemMap", ("TutorialType", s), ("CurrentTutorialItem", item));
        }).ToArray();
        Set(tutorial, "tutorialItems", NestedArray(typeof(TutorialController), "TutorialItemMap", items));
    }

    static BannerController Banner(string name, Transform parent)
    {
        var go = UI(name, parent);
        Group(go);
        var c = new RuntimeAnimatorController { name = name };
        c.AddState("DisabledAnim", 0.25f);
        c.AddState("EnablingAnim", 1.5f);
        c.AddTransition("EnablingAnim", "DisabledAnim").AtExitTime(1f);
        Animate(go, c);
        UI("Coin", go.transform, typeof(SkeletonGraphic));
        var banner = go.AddComponent<BannerController>();
        Set(banner, "spineAnimName", "animation");
        return banner;
    }

    static void BuildBattleBanners(Transform parent)
    {
        var go = UI("BattleBanners", parent);
        var banners = go.AddComponent<BattleBannersManager>();

        // The "GUNFIGHT" title: its enabling clip brings the battle HUD back (GunfightTitleAnimHelper.EnableHUD).
        var gunfight = UI("GunfightTitle", go.transform);
        Group(gunfight, false);
        var letters = UI("Letters", gunfight.transform);
        var letter = Text("Letter", letters.transform);
        UI("Guns", gunfight.transform, typeof(SkeletonGraphic));
        var titleAnimGO = UI("TitleAnimation", gunfight.transform);
        var disabling = new AnimationClip("GunfightTitleDisabling", 0.5f);
        var titleAnim = new RuntimeAnimatorController { name = "GunfightTitle" };
        titleAnim.AddState("GunfightTitleIdle", 0.25f);
        titleAnim.AddState("GunfightTitleEnabling", ClipWithEvent("GunfightTitleEnabling", 1.2f, "EnableHUD", 1f));
        titleAnim.AddState("GunfightTitleDisabling", disabling);
        titleAnim.AddAnyStateTransition("GunfightTitleDisabling").WhenTrigger("Disable");
        Animate(titleAnimGO, titleAnim);
        Set(titleAnimGO.AddComponent<GunfightTitleAnimHelper>(), "hudController", parent.GetComponentInChildren<HUDScreenController>(true));
        var title = gunfight.AddComponent<GunfightTitleController>();
        Set(title, "gunfightText", "GUNFIGHT");
        Set(title, "animationClip", disabling);
        Set(title, "singleCharacterAnimTime", 0.2f);
        Set(title, "singleCharacterDisablingAnimTime", 0.2f);
        Set(title, "characterScaleCurve", Curve());
        Set(title, "oneCharacterText", letter);
        Set(banners, "gunfightBanner", title);

        var enemyAction = Banner("EnemyActionBanner", go.transform);
        Set(banners, "enemyActionText", Text("EnemyAction", enemyAction.transform));
        Set(banners, "enemyActionBanner", enemyAction);
        Set(banners, "yourTurnBanner", Banner("YourTurnBanner", go.transform));
        Set(banners, "enemyTurnBanner", Banner("EnemyTurnBanner", go.transform));
    }

    // The tips for the selected action and the circle that fills while the end-turn key is held.
    static void BuildEndTurnTips(Transform parent)
    {
        var go = UI("SelectedActionButtonTips", parent);
        var tips = go.AddComponent<SelectedActionButtonTipsController>();
        var circle = Img("EndTurnCircle", go.transform);
        circle.fillAmount = 0f;
        Set(tips, "endTurnCircleImg", circle);
        Set(tips, "endTurnTimeTreshold", 1f);
        var items = Enum.GetValues(typeof(ButtonTips)).Cast<ButtonTips>().Select(t =>
        {
            var tipGO = UI("Tip" + t, go.transform);
            Text("Label", tipGO.transform, t.ToString());
            tipGO.SetActive(false);
            return Nested(typeof(SelectedActionButtonTipsController), "ButtonTip", ("buttonTipType", t), ("buttonTipGO", tipGO));
        }).ToArray();
        Set(tips, "buttonTips", NestedArray(typeof(SelectedActionButtonTipsController), "ButtonTip", items));
    }
}
