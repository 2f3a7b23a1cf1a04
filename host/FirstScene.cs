// The first (persistent) scene as the game's own scene holds it: the master hub, the managers, the camera,
// the UI hubs and their screens, the EventSystem, and the assets they reference in their plainest form. The engine stand-in
// wakes and starts behaviours in the order they are added, so the objects are made in the order the game's start needs.
using System;
using System.Linq;
using Chronos;
using Com.LuisPedroFonseca.ProCamera2D;
using GALDEVIO;
using GALDEVIO.Localization;
using GALDEVIO.UI;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using static Assets;

public static partial class FirstScene
{
    public const string Name = "Persistent";
    public const float MenuVideoSeconds = 30f;

    /// <summary>
    /// Build only runs once it is registered under Name, so LoadScene(Name) cannot find the scene
    /// before this call.
    /// </summary>
    public static void Register() => SceneManager.RegisterBuilder(Name, Build);

    // Registers and loads the first scene, then runs enough frames for the main menu to come up (GameControl waits 1 s).
    public static void Boot(int frames = 120)
    {
        // Registering must come before loading. The frame count must cover GameControl's
        // one-second wait, or the menu may not be up yet.
        Register();
        SceneManager.LoadScene(Name);
        Engine.Run(frames);
    }

    static void Build()
    {
        // The hub has no parent, so it is a root object. Everything built below hangs under its
        // transform.
        var hub = Obj("MasterSystemHub", null);
        hub.tag = "MasterSystemHub";
        hub.AddComponent<MasterSystemHub>();
        var root = hub.transform;

        // The clocks are built first, before any Timeline below names one of their keys.
        BuildClocks(root);
        var input = Obj("InputManager", root, typeof(Timeline));
        input.AddComponent<InputManager>();
        Obj("EventSystem", root, typeof(EventSystem));
        BuildCamera(root);
        var video = BuildVideoCamera(root);

        var skills = BuildSkills();
        var weapons = BuildGuns();
        // Dynamite is built apart from the guns because it goes to ExplosiveWeapons and to the
        // player prefab, not to PlayerWeapons. It is not default, so it is not purchased at start.
        var dynamite = Weapon<DynamiteWeaponBasic>("Dynamite", "Dynamite", 3, false);
        dynamite.ExplosionDamage = 3; dynamite.TurnsToDetonation = 1; dynamite.ThrowForce = 10f;
        dynamite.AttachmentName = "dynamite"; dynamite.AimAttachmentName = "dynamite_tip"; dynamite.ProjectilePrefab = DynamiteStick();
        BuildManagers(root);

        // UnlockableManager, DataPersistanceManager and SkillManager start before GameControl.
        var unlockables = Obj("UnlockableManager", root).AddComponent<UnlockableManager>();
        // Flattening gives 12 skills, from three paths of four.
        unlockables.AllSkills = skills.SelectMany(p => p).ToArray();
        unlockables.PlayerWeapons = weapons;
        unlockables.ExplosiveWeapons = new[] { dynamite };
        Obj("DataPersistanceManager", root).AddComponent<DataPersistanceManager>();
        var skillManager = Obj("SkillManager", root).AddComponent<SkillManager>();
        // Indexes 0, 1 and 2 follow the Good, Bad, Ugly order that BuildSkills returns.
        skillManager.GoodSkills = skills[0]; skillManager.BadSkills = skills[1]; skillManager.UglySkills = skills[2];

        var game = Obj("GameControl", root, typeof(Timeline)).AddComponent<GameControl>();
        game.MouseCursorTexture = Texture("MouseCursor");
        game.LevelNameToLoadOnNewGame = "Chapter 1";
        var tags = PlayerProfileScript.CHAPTER_TAGS;
        // Each chapter leads to the next tag, and the last leads to "<main_menu>". For tags A, B,
        // C this gives A→B, B→C, C→"<main_menu>". No tags give an empty table.
        game.ChapterTable = tags.Select((t, i) => new GameControl.SceneSuccessor { CurrentChapter = t, SuccessorChapter = i + 1 < tags.Length ? tags[i + 1] : "<main_menu>" }).ToArray();
        // The cast relies on BuildGuns keeping the revolver at index 0.
        game.PlayerPrefab = BuildPlayerPrefab(skills, (ColtWeapon)weapons[0], dynamite).transform;

        Obj("SettingsManager", root).AddComponent<SettingsManager>();
        Obj("ChapterSubtitlesManager", root).AddComponent<ChapterSubtitlesManager>();
        Obj("CharacterNamesManager", root).AddComponent<CharacterNamesManager>();
        BuildSpeechBubbles(root);

        BuildUI(root, video);

        // LanguageManager last, so its one LanguageChangedEvent reaches every subscriber.
        Obj("LanguageManager", root).AddComponent<LanguageManager>();
    }

    // Chronos: the Timekeeper with the eight global clocks TimeControl scales (TimeControl enables them shortly after Awake).
    static void BuildClocks(Transform root)
    {
        var keeper = Obj("Timekeeper", root, typeof(Timekeeper));
        // Every clock starts disabled. A parent is set only when one is given, so Root has none.
        GlobalClock Clock(string key, GlobalClock parent)
        {
            var c = keeper.AddComponent<GlobalClock>();
            c.key = key; c.enabled = false;
            if (parent != null) c.parent = parent;
            return c;
        }
        // The tree is Root → EverythingExceptPlayer → Enemy and DynamicObjects; Root → Player →
        // PlayerRootOnly; Root → GUI and Camera. Scaling a parent clock also scales its children.
        var rootClock = Clock("Root", null);
        var exceptPlayer = Clock("EverythingExceptPlayer", rootClock);
        var player = Clock("Player", rootClock);
        var time = Obj("TimeControl", root).AddComponent<TimeControl>();
        time.RootClock = rootClock;
        time.EverythingExceptPlayerClock = exceptPlayer;
        time.PlayerClock = player;
        time.PlayerRootOnlyClock = Clock("PlayerRootOnly", player);
        time.GUIClock = Clock("GUI", rootClock);
        time.EnemyClock = Clock("Enemy", exceptPlayer);
        time.CameraClock = Clock("Camera", rootClock);
        time.DynamicObjectsClock = Clock("DynamicObjects", exceptPlayer);
    }

    static void BuildCamera(Transform root)
    {
        var proxy = Obj("CameraProxyTarget", root);
        var cam = Obj("Main Camera", root);
        cam.tag = "MainCamera";
        // At z = -20 the camera stands in front of the scene along z. An orthographic size of 5
        // shows 10 world units of height.
        cam.transform.position = new Vector3(0f, 0f, -20f);
        var camera = cam.AddComponent<Camera>();
        camera.orthographic = true; camera.orthographicSize = 5f;
        cam.AddComponent<AudioListener>();
        var pro = cam.AddComponent<ProCamera2D>();
        // The camera follows the proxy rather than the player, and ProCamera2DController moves the
        // proxy.
        pro.AddCameraTarget(proxy.transform);
        cam.AddComponent<ProCamera2DTransitionsFX>();
        // The revolver asks for the "Shake" preset by name, so renaming these presets breaks that
        // lookup.
        cam.AddComponent<ProCamera2DShake>().ShakePresets.AddRange(new[] { new ShakePreset { Name = "Shake" }, new ShakePreset { Name = "Dynamite" } });
        cam.AddComponent<ProCamera2DNumericBoundaries>();
        cam.AddComponent<ProCamera2DForwardFocus>();
        cam.AddComponent<Colorful.BilateralGaussianBlur>();
        // This puts the camera on the Camera clock, so scaling CameraClock changes the camera's
        // time.
        cam.AddComponent<Timeline>().globalClockKey = "Camera";
        cam.AddComponent<ProCamera2DController>().ProxyTarget = proxy.transform;
    }

    // The menu's background video plays on its own camera; the confirmation message blurs it.
    static GameObject BuildVideoCamera(Transform root)
    {
        var go = Obj("VideoCamera", root, typeof(Camera));
        var player = go.AddComponent<VideoPlayer>();
        // The video does not start by itself. Looping repeats the 30-second clip for as long as
        // the menu stays open.
        player.playOnAwake = false; player.isLooping = true;
        player.clip = Video("MainMenuBackground", MenuVideoSeconds);
        // The video is drawn on the far plane, behind everything else this camera renders.
        player.renderMode = VideoRenderMode.CameraFarPlane;
        player.targetCamera = go.GetComponent<Camera>();
        go.AddComponent<Colorful.GaussianBlur>().enabled = false;
        return go;
    }

    static void BuildManagers(Transform root)
    {
        var masksGO = Obj("MasksHolder", root);
        var dynamicParent = Obj("DynamicObjects", root);
        dynamicParent.tag = "DynamicObjectsParent";
        var masks = masksGO.AddComponent<MasksHolder>();
        masks.DynamicObjectsParent = dynamicParent;
        // Arena masks use "Covers" where the level masks use "Ground". The targeting masks add the
        // hit-box layers to the walls, so a line stops at whichever it meets first.
        masks.ShadowMask = LayerMask.GetMask("Ground", "Obstacles");
        masks.PlatformMask = LayerMask.GetMask("Ground", "Obstacles");
        masks.OneWayPlatformMask = 0; // floors are on "Ground" (FerrColliderGenerator); the code names no one-way layer
        masks.CharactersMask = LayerMask.GetMask("Characters", "PlayerLayer");
        masks.VisionBlockingMask = LayerMask.GetMask("Ground", "Obstacles");
        masks.TargetingLineMask = LayerMask.GetMask("Ground", "Obstacles", "HitBoxSolid", "HitBoxPenetrable", "BodyHead");
        masks.InteractiblesMask = LayerMask.GetMask("ShootableObjects");
        masks.HitBoxes = LayerMask.GetMask("HitBoxPenetrable", "HitBoxSolid", "BodyHead");
        masks.ArenaVisionBlockingMask = LayerMask.GetMask("Obstacles", "Covers");
        masks.ArenaTargetingLineMask = LayerMask.GetMask("Obstacles", "Covers", "HitBoxSolid", "HitBoxPenetrable", "BodyHead");
        masks.PenetrationMask = LayerMask.GetMask("HitBoxPenetrable");

        var arena = Obj("BattleArenaInputController", root).AddComponent<BattleArenaInputController>();
        arena.DefaultReloadEnabledSprite = Sprite("ReloadEnabled");
        arena.DefaultReloadDisabledSprite = Sprite("ReloadDisabled");

        var soundGO = Obj("SoundMasterControl", root);
        var sound = soundGO.AddComponent<SoundMasterControl>();
        sound.MasterMixer = new AudioMixer { name = "Master" };
        sound.MusicMixer = new AudioMixer { name = "Music" };
        sound.SFXMixer = new AudioMixer { name = "SFX" };
        sound.VoiceoverMixer = new AudioMixer { name = "Voiceover" };
        AudioSource Source(string name) => Obj(name, soundGO.transform).AddComponent<AudioSource>();
        sound.NarratorSource = Source("Narrator");
        sound.DialogueSource = Source("Dialogue");
        sound.LevelMusicSource = Source("LevelMusic");
        sound.MainMenuMusicSource = Source("MainMenuMusic");
        sound.BattleMusicSource = Source("BattleMusic");
        sound.MainMenuMusic = Clip("MainMenuMusic", 120f);
        // All three snapshots belong to the Music mixer, not to Master.
        sound.MainMenuMusicSnapshot = sound.MusicMixer.AddSnapshot("MainMenu");
        sound.LevelMusicSnapshot = sound.MusicMixer.AddSnapshot("Level");
        sound.BattleArenaMusicSnapshot = sound.MusicMixer.AddSnapshot("BattleArena");

        var audioGO = Obj("AudioSystem", root);
        var audio = audioGO.AddComponent<AudioSystem>();
        audio.MainMixer = new AudioMixer { name = "Main" };
        audio.MainMusicAudioSource = Obj("MainMusic", audioGO.transform).AddComponent<AudioSource>();
        audio.MainMusicAudioSource.clip = Clip("MainMusic", 120f);
        audio.MainMusicAudioSource.loop = true;
        audio.DynamicTimescaleIndependentAudioSourcePrefab = Engine.CreatePrefab("DynamicAudioSourceUnscaled", typeof(AudioSource)).GetComponent<AudioSource>();
        audio.DynamicTimescaleDependentAudioSourcePrefab = Engine.CreatePrefab("DynamicAudioSource", typeof(AudioSource), typeof(Timeline)).GetComponent<AudioSource>();
        // Each Channel value gets one mixer group and two sources routed into it: one without a
        // Timeline (unscaled) and one with a Timeline (scaled). A new enum member gets its binding
        // without further code.
        foreach (AudioSystem.Channel ch in Enum.GetValues(typeof(AudioSystem.Channel)))
        {
            var group = audio.MainMixer.AddGroup(ch.ToString());
            var unscaled = Obj(ch + "Unscaled", audioGO.transform).AddComponent<AudioSource>();
            var scaled = Obj(ch.ToString(), audioGO.transform, typeof(Timeline)).AddComponent<AudioSource>();
            unscaled.outputAudioMixerGroup = group; scaled.outputAudioMixerGroup = group;
            audio.AudioSourcesToChannelsBinding.Add(new AudioSystem.AudioSourceBinding
            { ChannelName = ch, ChannelMixerGroup = group, TimescaleIndependentAudioSource = unscaled, TimescaleDependentAudioSource = scaled });
        }

        var score = Obj("ScoreManager", root).AddComponent<ScoreManager>();
        // Every public ScoreValuation field is set to +10 for each kind. HealthLostValue is
        // overwritten just after, so moving that line above this loop would turn it back to +10.
        foreach (var f in typeof(ScoreManager).GetFields().Where(f => f.FieldType == typeof(ScoreManager.ScoreValuation)))
            f.SetValue(score, new ScoreManager.ScoreValuation { EliminationValue = 10, SurvivalValue = 10, ReachTargetValue = 10 });
        score.HealthLostValue = new ScoreManager.ScoreValuation { EliminationValue = -10, SurvivalValue = -10, ReachTargetValue = -10 };   // lost health lowers the score

        var sprites = Obj("SpriteManager", root).AddComponent<SpriteManager>();
        // Each sprite is looked up under its field's name, so renaming a field changes which asset
        // it gets.
        foreach (var f in typeof(SpriteManager).GetFields().Where(f => f.FieldType == typeof(Sprite)))
            f.SetValue(sprites, Sprite(f.Name));
        foreach (var f in typeof(SpriteManager).GetFields().Where(f => f.FieldType == typeof(Material)))
            f.SetValue(sprites, new Material((Shader)null) { name = f.Name });
        // The arena grid's move and reach-target markers are jumping indicators on a clock.
        Transform Indicator(string name)
        {
            // Markers run on the DynamicObjects clock and jump 0.3 units upward.
            var go = Engine.CreatePrefab(name, typeof(SpriteRenderer), typeof(Timeline), typeof(JumpingIndicator));
            go.GetComponent<Timeline>().globalClockKey = "DynamicObjects";
            go.GetComponent<JumpingIndicator>().LocalEnd = new Vector2(0f, 0.3f);
            return go.transform;
        }
        sprites.MoveIndicator = Indicator("MoveIndicator");
        sprites.TargetReachIndicator = Indicator("TargetReachIndicator");
        sprites.IconPrefab = Engine.CreatePrefab("Icon", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();

        Obj("MaterialManager", root).AddComponent<MaterialManager>();

        var notificationsGO = Obj("NotificationSpawner", root, typeof(Timeline));
        var notifications = notificationsGO.AddComponent<NotificationSpawner>();
        // One Notification prefab is shared by all five notification kinds.
        var note = Engine.CreatePrefab("Notification", typeof(TextMesh), typeof(SpriteRenderer), typeof(Timeline), typeof(Notification)).GetComponent<Notification>();
        note.textmesh = note.GetComponent<TextMesh>(); note.spriteRender = note.GetComponent<SpriteRenderer>();
        note.speedCurve = Curve(); note.fadeCurve = Curve();
        notifications.checkpointNotificationPrefab = notifications.bloodsuckNotificationPrefab = notifications.itemPickNotificationPrefab =
            notifications.genericNotificationPrefab = notifications.scorePointsNotificationPrefab = note;
        notifications.NotificationParent = notificationsGO;

        Obj("SceneryManager", root).AddComponent<SceneryManager>();
        Obj("SteamClient", root).AddComponent<SteamClient>();
        Obj("AchievementTracker", root).AddComponent<AchievementTracker>();
        // The field is found by the string "actions", so renaming it breaks this line without a
        // compile error.
        Set(Obj("ActionsController", root).AddComponent<ActionsController>(), "actions", BuildActions());
    }

    // ---- assets: skills, weapons, actions (ScriptableObjects with the fields the code reads) ----

    // Good, Bad and Ugly paths: three active skills and a passive each.
    static SkillBase[][] BuildSkills()
    {
        // Sprite names come from the tag. "PiercingShot" needs "PiercingShot1", "PiercingShot2",
        // "PiercingShotActive" and "PiercingShotInactive". Tags with spaces keep them, as in "High
        // Noon1".
        SkillBase Skill<T>(string tag, string name, int order, TurnBasedControlComponent.ActionType id) where T : SkillBase
        {
            var s = ScriptableObject.CreateInstance<T>();
            s.name = tag; s.Tag = tag; s.SkillName = name; s.Order = order; s.SkillID = id;
            s.LevelOneSprite = Sprite(tag + "1"); s.LevelTwoSprite = Sprite(tag + "2");
            s.WheelActiveIcon = Sprite(tag + "Active"); s.WheelInactiveIcon = Sprite(tag + "Inactive");
            s.AimPointAttachmentName = "<copy_primary>";   // the gun skills aim from the revolver's tip
            return s;
        }
        const TurnBasedControlComponent.ActionType S1 = TurnBasedControlComponent.ActionType.Skill1,
            S2 = TurnBasedControlComponent.ActionType.Skill2, S3 = TurnBasedControlComponent.ActionType.Skill3,
            P = TurnBasedControlComponent.ActionType.PassiveSkill;
        // Within each path, Order runs 1 to 4, Skill1 to Skill3 take the first three slots, and
        // the passive comes last.
        return new[]
        {
            new[] { Skill<PiercingShot>("PiercingShot", "Piercing Shot", 1, S1), Skill<RicochetShot>("RicochetShot", "Ricochet Shot", 2, S2),
                    Skill<HighNoon>("High Noon", "High Noon", 3, S3), Skill<PassiveSkill>("Sharpshooter", "Sharpshooter", 4, P) },
            new[] { Skill<BackstabSkill>("BackstabSkill", "Backstab", 1, S1), Skill<Deringer>("Deringer", "Deringer", 2, S2),
                    Skill<ThoseWhoDig>("Those_Who_Dig", "Those Who Dig", 3, S3), Skill<PassiveSkill>("QuickAndDirty", "Quick and Dirty", 4, P) },
            new[] { Skill<HoneyBombSkill>("HoneyBomb", "Honey Bomb", 1, S1), Skill<MosquitoWithHarmonica>("Mosquito_with_Harmonica", "Mosquito with Harmonica", 2, S2),
                    Skill<OnTheHouseSkill>("On_The_House", "On the House", 3, S3), Skill<PassiveSkill>("ShortFuse", "Short Fuse", 4, P) },
        };
    }

    static T Weapon<T>(string tag, string name, int maxAmmo, bool isDefault) where T : WeaponBase
    {
        var w = ScriptableObject.CreateInstance<T>();
        w.name = tag; w.Tag = tag; w.WeaponName = name; w.MaxAmmo = maxAmmo;
        // Purchased follows Default, so at start the player owns only the default weapon.
        w.Default = isDefault; w.Purchased = isDefault;
        w.PrimaryShootActiveSprite = Sprite(tag + "ShootActive"); w.PrimaryShootInactiveSprite = Sprite(tag + "ShootInactive");
        w.SecondaryShootActiveSprite = Sprite(tag + "SecondaryActive"); w.SecondaryShootInactiveSprite = Sprite(tag + "SecondaryInactive");
        // These values are defaults for every ColtWeapon. The shotgun's DamageDealt of 3
        // overwrites the 1 set here.
        if (w is ColtWeapon colt)
        {
            colt.DamageDealt = 1;
            colt.ShotSounds = new SoundMasterControl.AudioClipSet { AudioSet = new[] { Clip("Shot", 1f) } };
            colt.DryFireSounds = new SoundMasterControl.AudioClipSet { AudioSet = new[] { Clip("DryFire", 1f) } };
            colt.ReloadSounds = new SoundMasterControl.AudioClipSet { AudioSet = new[] { Clip("Reload", 1f) } };
            colt.ReloadEnabledSprite = Sprite("ReloadEnabled"); colt.ReloadDisabledSprite = Sprite("ReloadDisabled");
            colt.GunShopSpriteUnlocked = Sprite(tag + "Unlocked"); colt.GunShopSpriteLocked = Sprite(tag + "Locked");
        }
        return w;
    }

    // The revolver the player starts with, whose shot is a bullet flying from the gun tip (a trigger on a body without gravity),
    // and the shop's guns: the shotgun and the legendary Eldorado (sold once its pieces are found).
    static WeaponBase[] BuildGuns()
    {
        var gun = Weapon<ColtWeapon>("Six_Shooter", "Six Shooter", 6, true);
        gun.AttachmentName = "six_shooter"; gun.AimAttachmentName = "six_shooter_tip";
        gun.CameraShakePreset = "Shake"; gun.ShotForce = 1500f;
        var shot = Engine.CreatePrefab("Bullet", typeof(Rigidbody2D), typeof(CircleCollider2D));
        // The bullet runs on the DynamicObjects clock, so slowing that clock slows bullets in
        // flight.
        shot.AddComponent<Timeline>().globalClockKey = "DynamicObjects";
        shot.GetComponent<Rigidbody2D>().gravityScale = 0f;
        var c = shot.GetComponent<CircleCollider2D>();
        c.radius = 0.1f; c.isTrigger = true;
        shot.AddComponent<Bullet>();
        gun.ShotPrefab = shot;
        var shotgun = Weapon<ColtWeapon>("Shotgun", "Shotgun", 2, false);
        shotgun.MoneyCost = 20; shotgun.DamageDealt = 3; shotgun.Accuracy = 1; shotgun.Stability = 1;
        var eldorado = Weapon<EldoradoWeapon>("Eldorado", "Eldorado", 6, false);
        eldorado.MoneyCost = 60; eldorado.DamageDealt = 2; eldorado.Accuracy = 3; eldorado.Stability = 3;
        // Keep the revolver first, because the player prefab casts weapons[0] to ColtWeapon.
        return new WeaponBase[] { gun, shotgun, eldorado };
    }

    static ActionBase[] BuildActions()
    {
        ActionBase Action<T>(string tag, string name, TurnBasedControlComponent.ActionType type, int ap) where T : ActionBase
        {
            var a = ScriptableObject.CreateInstance<T>();
            a.name = tag;
            // These private fields are set by name, so the strings must match the field names in
            // ActionBase.
            Set(a, "actionName", name); Set(a, "tag", tag); Set(a, "actionType", type); Set(a, "actionPointsCost", ap);
            Set(a, "activeSprite", Sprite(tag + "Active")); Set(a, "inactiveSprite", Sprite(tag + "Inactive"));
            return a;
        }
        // Reload costs 0 action points and Fan the Hammer costs 2. Every other action costs 1.
        return new ActionBase[]
        {
            Action<ShootAction>("Shoot", "Shoot", TurnBasedControlComponent.ActionType.Shoot, 1),
            Action<MoveAction>("Move", "Move", TurnBasedControlComponent.ActionType.Move, 1),
            Action<MeleeAction>("Melee", "Melee", TurnBasedControlComponent.ActionType.Melee, 1),
            Action<BloodsuckAction>("Bloodsuck", "Bloodsuck", TurnBasedControlComponent.ActionType.Bloodsuck, 1),
            Action<DynamiteAction>("Dynamite", "Dynamite", TurnBasedControlComponent.ActionType.Dynamite, 1),
            Action<HealAction>("Heal", "Heal", TurnBasedControlComponent.ActionType.Heal, 1),
            Action<ReloadAction>("Reload", "Reload", TurnBasedControlComponent.ActionType.Reload, 0),
            Action<SecondaryShootAction>("SecondaryShoot", "Fan the Hammer", TurnBasedControlComponent.ActionType.SecondaryShoot, 2),
            Action<InteractObjectAction>("Interact", "Interact", TurnBasedControlComponent.ActionType.InteractObject, 1),
        };
    }

    static void BuildSpeechBubbles(Transform root)
    {
        var bubble = Engine.CreatePrefab("SpeechBubble");
        var content = UI("Content", bubble.transform);
        Group(content);
        var anim = new RuntimeAnimatorController { name = "SpeechBubble" };
        // Each of the four states lasts 0.2 s. Only the enabling and disabling states move on by
        // themselves at exit time; DisabledBubble and BubbleEnabled hold until something changes
        // them.
        foreach (var state in new[] { "DisabledBubble", "EnablingBubble", "BubbleEnabled", "DisablingBubble" }) anim.AddState(state, 0.2f);
        anim.AddTransition("EnablingBubble", "BubbleEnabled").AtExitTime();
        anim.AddTransition("DisablingBubble", "DisabledBubble").AtExitTime();
        Animate(content, anim);
        var underlay = Img("Underlay", content.transform);
        var text = Text("Text", content.transform);
        var ctrl = bubble.AddComponent<InGameSpeechBubbleController>();
        Set(ctrl, "textDisplayingAnimCurve", Curve());
        Set(ctrl, "fadeStep", 10f);
        // Two characters appear per step while the text is revealed.
        Set(ctrl, "charactersDisplayedAtOnce", 2);
        Set(ctrl, "underlayImg", underlay);
        Set(ctrl, "bubbleText", text);
        Set(Obj("SpeechBubblesManager", root).AddComponent<SpeechBubblesManager>(), "speechBubblePrefabGO", bubble);
    }
}
