// The player prefab (an asset, outside the scene) as the game's code requires it (GetComponent calls, the events its components
// ask each other, RequireComponent): the root with the components PlayerSystemHub and GameControl read, ground and ledge
// sensors, ladder/interact handling, aiming and a knife (AttachmentController attaches the melee weapon), the state machine
// (PlayerStateSystemHub with its Animator controller, built in code since controller assets are data) with the arena's states,
// and the Spine skeleton with its animation hub, IK bones, attachments and the body hitbox arena shots hit. The feet are the
// pivot (the ladder and ledge code place the player by its feet).
using System.Collections.Generic;
using Chronos;
using Spine;
using Spine.Unity;
using UnityEngine;
using static Assets;
using Slot = PlayerAnimationHub.AnimationSlotType;
using State = PlayerStateSystemHub.StateNames;

public static partial class FirstScene
{
    /// <summary>
    /// Builds the player root, wires its components to each other and returns the root. The skills
    /// argument is read at indices 0, 1 and 2, so it needs at least three entries. The skeleton
    /// step has to run before the aiming block, because the targeting line and sprite are parented
    /// to the gun tip bone that it hands back through ik.
    /// </summary>
    static GameObject BuildPlayerPrefab(SkillBase[][] skills, ColtWeapon gun, DynamiteWeaponBasic dynamite)
    {
        var p = Engine.CreatePrefab("Player");
        p.tag = "Player";
        p.layer = LayerMask.NameToLayer("PlayerLayer");
        // The state machine object below uses the same Chronos clock key "Player", so the root and
        // the Animator object follow one clock.
        p.AddComponent<Timeline>().globalClockKey = "Player";
        var box = p.AddComponent<BoxCollider2D>();
        box.size = new Vector2(0.8f, 1.8f);
        // The offset is half the height, so the box spans y 0 to 1.8 above the root (size 1.8,
        // offset 0.9) and its bottom edge sits at the feet pivot.
        box.offset = new Vector2(0f, box.size.y / 2f);
        var body = p.AddComponent<Rigidbody2D>();
        // A kinematic body is not moved by gravity or forces, which leaves all motion to the
        // controller scripts added below.
        body.isKinematic = true;
        var hub = p.AddComponent<PlayerSystemHub>();
        var cc = p.AddComponent<Prime31.CharacterController2D>();
        // The character controller collides only with objects on the Ground and Obstacles layers.
        cc.platformMask = LayerMask.GetMask("Ground", "Obstacles");
        p.AddComponent<ForceSolver>();
        var move = p.AddComponent<PlayerControllerMovement>();
        move.WalkSpeed = 4f; move.SprintSpeed = 7f; move.DefaultSpeedDampening = 10f;
        move.AccelerationOfPushPullObject = Curve();
        move.HighJumpHeight = 3f;
        // Three pull-up keyframes, each a position paired with a frame, given in rising frame
        // order 6, 12 and 18.
        move.LadderPullUpKeyframes = new List<EnemyActor.AnimationKeyFrame>
        {
            new EnemyActor.AnimationKeyFrame { Position = new Vector2(0f, 0.5f), Frame = 6 },
            new EnemyActor.AnimationKeyFrame { Position = new Vector2(0.4f, 0.4f), Frame = 12 },
            new EnemyActor.AnimationKeyFrame { Position = new Vector2(0.6f, 0.1f), Frame = 18 },
        };
        var actor = p.AddComponent<PlayerActor>();
        actor.HUD = PlayerActor.HUDType.Jack;
        actor.Affiliation = Actor.Factions.Player;
        // Only these three motion abilities are switched on for the player.
        actor.Motion = new Actor.MotionCapabilities { Jump = true, LedgeGrab = true, LadderClimb = true };
        actor.MeleeAttackSprite = Sprite("MeleeAttack");
        actor.Collider = box;
        actor.MovementController = move;
        // The movement controller and the actor reference each other, and movement is driven
        // through the Prime31 controller created above.
        move.Controller = cc; move.Actor = actor;
        var health = p.AddComponent<Health>();
        // Current health equals the maximum, so the player starts at full health.
        health.maxHealth = 10; health.currentHealth = 10; health.HitShakePreset = "Shake";
        var blood = p.AddComponent<BloodManager>();
        // Blood starts at half the cap: 3 of 6.
        blood.MaxBlood = 6; blood.CurrentBlood = 3;
        // This one AudioSource is shared: skill sounds (59) and both the primary and melee weapon
        // sounds (63) play through it.
        blood.BloodsuckAudioSource = p.AddComponent<AudioSource>();
        var skill = p.AddComponent<SkillControl>();
        // Good, bad and ugly skill sets come from skills[0], skills[1] and skills[2] in that
        // order.
        skill.GoodSkills = skills[0]; skill.BadSkills = skills[1]; skill.UglySkills = skills[2];
        skill.SkillSoundSource = blood.BloodsuckAudioSource;
        var weapons = p.AddComponent<WeaponController>();
        weapons.PrimaryWeapon = gun;
        weapons.ExplosiveWeapon = dynamite;
        weapons.PrimaryWeaponSoundSource = weapons.MeleeWeaponSoundSource = blood.BloodsuckAudioSource;
        // The hub only receives references to components created above, so it must be filled after
        // all of them exist.
        hub.PlayerCollider = box; hub.MovementController = move; hub.BloodManager = blood; hub.Actor = actor;
        hub.SkillController = skill; hub.WeaponControls = weapons; hub.PlayerHealth = health;
        p.AddComponent<PhysicsSensors>();
        var swapper = p.AddComponent<PlayerColliderSwapper>();
        swapper.PlayerCollider = box;
        // Standing and hanging copy the box as it stands here: offset (0, 0.9), size (0.8, 1.8).
        // Crouch keeps the 0.8 width and drops the height to 1.2 with offset 0.6, so its bottom
        // edge stays at y 0.
        swapper.StandingSetting = new PlayerColliderSwapper.Collider2DSetting { Offset = box.offset, Size = box.size };
        swapper.CrouchSetting = new PlayerColliderSwapper.Collider2DSetting { Offset = new Vector2(0f, 0.6f), Size = new Vector2(box.size.x, 1.2f) };
        swapper.HangingSetting = new PlayerColliderSwapper.Collider2DSetting { Offset = box.offset, Size = box.size };
        // Arena shots aim at the chest.
        foreach (var setting in new[] { swapper.StandingSetting, swapper.CrouchSetting, swapper.HangingSetting })
            setting.TargetOffset = new Vector2(0f, 1.2f);
        var ledge = p.AddComponent<LedgeGrab>();
        ledge.PlayerScript = true; ledge.WaitForTransitionAnimationToFinish = true;
        ledge.GrabTreshold = 0.6f; ledge.MinimumHeight = 1f; ledge.PullUpLength = 3.2f;
        // The ledge sizes are read from the box at this point, so a change to the box size at 26
        // carries over to them.
        ledge.CharacterHeight = box.size.y; ledge.CharacterWidth = box.size.x;
        ledge.PlayerMovementScript = move; ledge.CharacterCollider = box; ledge.CharacterObject = p.transform;
        p.AddComponent<PlayerInteractHandler>();

        // The skeleton must be built before the state machine, because the state machine builder
        // fetches the PlayerAnimationHub that this call adds to the skeleton object.
        var skeleton = BuildPlayerSkeleton(p, out var ik);
        ledge.SkeletonAnim = skeleton;
        BuildPlayerStateMachine(p, skeleton);

        var aim = p.AddComponent<AimingControl>();
        aim.WeaponControl = weapons;
        aim.AimStartPoint = new Vector2(0.3f, 1.3f);   // the throwing hand
        // The targeting line and sprite are children of the gun tip bone, so they move with the
        // gun hand. The circle is a child of the root.
        aim.TargetingLine = Obj("TargetingLine", ik.GunTipTrans, typeof(LineRenderer)).GetComponent<LineRenderer>();
        aim.TargetingCircle = Obj("TargetingCircle", p.transform, typeof(LineRenderer)).GetComponent<LineRenderer>();
        aim.TargetingSprite = Obj("TargetingSprite", ik.GunTipTrans, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        // All three targeting visuals start hidden.
        foreach (var go in new[] { aim.TargetingLine.gameObject, aim.TargetingCircle.gameObject, aim.TargetingSprite.gameObject }) go.SetActive(false);
        weapons.AimControl = aim;
        // The knife is a runtime ScriptableObject instance rather than an asset.
        var knife = ScriptableObject.CreateInstance<MeleeWeaponBasic>();
        // AttachmentName and AimAttachmentName match the "knife" point attachment in the
        // weapon_drawn and knife slots and the "knife_tip" point in the guntips slot, all added in
        // the skeleton builder.
        knife.name = knife.Tag = "Knife"; knife.WeaponName = "Knife"; knife.AttachmentName = "knife"; knife.AimAttachmentName = "knife_tip";
        knife.MaxAmmo = -1; knife.Damage = 1; knife.Default = knife.Purchased = true;
        weapons.MeleeWeapon = knife;
        return p;
    }

    // ---- Spine skeleton: animations with the events the animation hub reads, the attachment slots and the IK bones ----

    static SkeletonAnimation BuildPlayerSkeleton(GameObject p, out SkeletonBonesIK ik)
    {
        // The skeleton data asset is created in memory, and all of its animations, slots and
        // attachments are added in code below.
        var asset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
        asset.name = "Jack_SkeletonData";
        var data = asset.GetSkeletonData(true);
        // Each pair is a clip name and its length in seconds. These clips carry no events.
        foreach (var (clip, seconds) in new[] { ("idle", 1f), ("walk", 0.8f), ("sprint", 0.6f), ("jump_up", 0.4f), ("jump_fall", 0.4f),
            ("ladder_idle", 1f), ("ladder_up", 0.667f), ("ladder_down", 0.667f), ("ladder_pull_up", 0.6f), ("webbed", 1f), ("death", 1f),
            ("hands_idle", 1f), ("heal_action", 0.5f) })
            data.AddAnimation(clip, seconds);
        // grab_end fires at 0.3 s, the last instant of the 0.3 s clip.
        data.AddAnimation("ledge_grab", 0.3f).AddEvent(0.3f, "grab_end");
        // ledge_grab_finish fires at 0.667 s, just before the 0.7 s clip ends.
        data.AddAnimation("pull_up", 0.7f).AddEvent(0.667f, "ledge_grab_finish");
        // The gun draw also tells the weapon the arena aim starts (shoot_aiming).
        data.AddAnimation("gun_draw", 0.25f).AddEvent(0.25f, "gun_draw_finish").AddEvent(0.25f, "shoot_aiming");
        // reloaded fires at 0.4 s and reload_finish at the clip's end, 0.5 s, so the two always
        // arrive in that order.
        data.AddAnimation("reload", 0.5f).AddEvent(0.4f, "reloaded").AddEvent(0.5f, "reload_finish");
        // The arena's: battle idle reports the player battle-ready (the arena's movement waits for it); the knife attack's hit
        // frame deals the damage (melee_hit); the dynamite throw's release frame lets the stick go (dynamite_end).
        data.AddAnimation("battle_idle", 1f).AddEvent(0.1f, "battle_ready");
        data.AddAnimation("melee_idle", 1f);
        // melee_hit sits halfway through the 0.6 s attack, at 0.3 s.
        data.AddAnimation("melee_attack", 0.6f).AddEvent(0.3f, "melee_hit");
        data.AddAnimation("dynamite_idle", 1f);
        // dynamite_end fires at 0.3 s of the 0.5 s throw.
        data.AddAnimation("dynamite_action", 0.5f).AddEvent(0.3f, "dynamite_end");
        // In Percent position mode, Spine reads a position on the path as a fraction of its
        // length.
        data.AddPathConstraint("aim_path").PositionMode = PositionMode.Percent;
        var skin = data.DefaultSkin;
        // Adds a slot and registers each attachment in the default skin under that slot's index
        // and the attachment's own name. Because entries are keyed by slot, the same name
        // ("knife") can live in two slots.
        void SlotWith(string slot, params Attachment[] attachments)
        {
            int i = data.AddSlot(slot).Index;
            foreach (var a in attachments) skin.SetAttachment(i, a.Name, a);
        }
        // Placeholders stand for the weapon images; the gun tips are the points the shot leaves from.
        SlotWith("weapon_drawn", new PointAttachment("six_shooter"), new PointAttachment("knife"), new PointAttachment("dynamite"));
        SlotWith("gun_holstered", new PointAttachment("six_shooter_holster"));
        SlotWith("knife", new PointAttachment("knife"));
        // The six_shooter_tip point sits 0.6 ahead, the same offset the gun_tip bone has from the
        // gun hand below.
        SlotWith("guntips", new PointAttachment("six_shooter_tip", 0.6f, 0f), new PointAttachment("knife_tip", 0.3f, 0f), new PointAttachment("dynamite_tip", 0.2f, 0f));
        // The body's bounding box, which arena shots hit (the hitbox below).
        int hitboxSlot = data.AddSlot("hitbox", "body").Index;
        // The vertices are x,y pairs (-0.4,0), (0.4,0), (0.4,1.8), (-0.4,1.8): a 0.8 by 1.8
        // rectangle from the feet up, matching the BoxCollider2D. The slot name "hitbox" and
        // attachment name "body" must match the follower's slotName and the receiver's
        // BoundingBoxName at 169–170.
        skin.SetAttachment(hitboxSlot, "body", new BoundingBoxAttachment("body", -0.4f, 0f, 0.4f, 0f, 0.4f, 1.8f, -0.4f, 1.8f));

        var go = Obj("Skeleton", p.transform);
        var anim = go.AddComponent<SkeletonAnimation>();
        anim.skeletonDataAsset = asset;
        var utility = go.AddComponent<SkeletonUtility>();
        // SkeletonUtility reads the skeleton through the SkeletonAnimation assigned here.
        utility.skeletonRenderer = anim;
        // Creates a child object at the given local position and adds a SkeletonUtilityBone to it.
        SkeletonUtilityBone Bone(string name, Transform parent, float x, float y)
        {
            var b = Obj(name, parent);
            b.transform.localPosition = new Vector3(x, y, 0f);
            return b.AddComponent<SkeletonUtilityBone>();
        }
        ik = go.AddComponent<SkeletonBonesIK>();
        ik.SkeletonUtility = utility;
        // The hip sits at 0.9, half the 1.8 body height. The head sits at 1.6 and the aim pivot at
        // 1.3.
        ik.HipBone = Bone("hip", go.transform, 0f, 0.9f);
        ik.HeadBone = Bone("head", go.transform, 0f, 1.6f);
        ik.AimPivotBone = Bone("aim_pivot", go.transform, 0f, 1.3f);
        ik.WeaponSlotBone = Bone("weapon_slot", go.transform, 0.2f, 1.2f);
        ik.GunHandBone = Bone("gun_hand", go.transform, 0.2f, 1.2f);
        // The gun tip is a child of the gun hand, 0.6 ahead of it, so it follows the hand.
        ik.GunTip = Bone("gun_tip", ik.GunHandBone.transform, 0.6f, 0f);
        ik.GunTipTrans = ik.GunTip.transform;
        // The right hand target sits at the gun hand's origin and moves with it, while the left
        // hand target hangs from the skeleton object.
        ik.HandRightTarget = Bone("hand_right_target", ik.GunHandBone.transform, 0f, 0f);
        ik.HandLeftTarget = Bone("hand_left_target", go.transform, -0.1f, 1.1f);
        go.AddComponent<AttachmentController>();
        // The hub's link back to the state machine (PlayerStateHub) is set at the end of the state
        // machine builder.
        var hub = go.AddComponent<PlayerAnimationHub>();
        hub.AnimationObject = anim;
        var hitbox = Obj("Hitbox", go.transform);
        // The hitbox child gets its own tag and the PlayerLayer, matching the root's layer.
        hitbox.tag = "BodyHead";
        hitbox.layer = LayerMask.NameToLayer("PlayerLayer");
        var follower = hitbox.AddComponent<BoundingBoxFollower>();
        follower.skeletonRenderer = anim; follower.slotName = "hitbox";
        hitbox.AddComponent<BodyshotReciever>().BoundingBoxName = "body";
        hitbox.AddComponent<ColliderPenetrableByAmmo>().Blocks = Actor.Factions.Enemy;
        return anim;
    }

    // ---- the state machine: two layers (body, hands) whose states carry the animations the hub plays; the arena's states ----

    static PlayerStateBase.AnimationInfo Anim(string name, Slot slot, int priority = 0, bool reselect = true, bool notifyEnd = false)
        => new PlayerStateBase.AnimationInfo { AnimationName = name, AnimationName2 = "", Priority = priority, ReselectAnimation = reselect, NotifyAboutEnd = notifyEnd, AnimationType = slot };

    /// <summary>
    /// Builds the Animator controller in code. Layer 0 is the body and layer 1 is the Hands layer
    /// added at 184. Both layers have a state named "Idle", so every hands-layer state and
    /// transition passes layer 1 explicitly.
    /// </summary>
    static void BuildPlayerStateMachine(GameObject p, SkeletonAnimation skeleton)
    {
        var c = new RuntimeAnimatorController { name = "Jack_States" };
        // Alive is declared here with the value 1f (true); the any-state Dead transition at 244
        // fires once it turns false.
        c.AddParameter("Alive", AnimatorControllerParameterType.Bool, 1f);
        c.AddLayer("Hands", 1f);
        // Adds a state on the given layer, attaches behaviour T, and puts the single AnimationInfo
        // into BodyAnimations or StateHandsAnimations by its slot. The other array is set to an
        // empty array, not null.
        void Add<T>(string name, State state, int layer, PlayerStateBase.AnimationInfo anim) where T : PlayerStateBase
        {
            c.AddState(name, 1f, false, null, layer);
            var s = c.AddBehaviour<T>(name, layer);
            s.StateName = state;
            s.SkeletonAnimationAsset = skeleton.skeletonDataAsset;
            s.BodyAnimations = anim.AnimationType == Slot.Body ? new[] { anim } : new PlayerStateBase.AnimationInfo[0];
            s.StateHandsAnimations = anim.AnimationType == Slot.Hands ? new[] { anim } : new PlayerStateBase.AnimationInfo[0];
        }
        // Short names for the condition modes used in the transitions below.
        const RuntimeAnimatorController.ConditionMode Greater = RuntimeAnimatorController.ConditionMode.Greater,
            Less = RuntimeAnimatorController.ConditionMode.Less, Equals = RuntimeAnimatorController.ConditionMode.Equals;

        // Body layer.
        Add<IdleState>("Idle", State.Idle, 0, Anim("idle", Slot.Body));
        Add<PlayerStateBase>("Walk", State.Walk, 0, Anim("walk", Slot.Body));
        Add<PlayerStateBase>("Sprint", State.Sprint, 0, Anim("sprint", Slot.Body));
        Add<PlayerStateBase>("JumpUp", State.JumpUp, 0, Anim("jump_up", Slot.Body, reselect: false));
        Add<PlayerStateBase>("JumpFall", State.JumpFall, 0, Anim("jump_fall", Slot.Body));
        Add<PlayerStateBase>("Hanging", State.Hanging, 0, Anim("ledge_grab", Slot.Body, reselect: false));
        Add<PlayerStateBase>("PullingUp", State.PullingUp, 0, Anim("pull_up", Slot.Body, reselect: false));
        Add<PlayerStateBase>("Ladder_Idle", State.Ladder_Idle, 0, Anim("ladder_idle", Slot.Body));
        Add<PlayerStateBase>("Ladder_Up", State.Ladder_Up, 0, Anim("ladder_up", Slot.Body));
        Add<PlayerStateBase>("Ladder_Down", State.Ladder_Down, 0, Anim("ladder_down", Slot.Body));
        Add<PlayerStateBase>("Ladder_PullingUp", State.Ladder_PullingUp, 0, Anim("ladder_pull_up", Slot.Body, reselect: false));
        Add<PlayerStateBase>("Webbed", State.Webbed, 0, Anim("webbed", Slot.Body));
        Add<PlayerStateBase>("Dead", State.Dead, 0, Anim("death", Slot.Body, reselect: false));
        // Walking needs two transitions, one per direction: the axis above 0.1 or below -0.1, and
        // grounded.
        c.AddTransition("Idle", "Walk").WhenFloat("HorizontalAxis", Greater, 0.1f).WhenBool("Grounded", true);
        c.AddTransition("Idle", "Walk").WhenFloat("HorizontalAxis", Less, -0.1f).WhenBool("Grounded", true);
        // Conditions on one transition must all hold, so this fires only while the axis is inside
        // (-0.1, 0.1). For example, 0.05 returns to Idle, while 0.3 stays in Walk.
        c.AddTransition("Walk", "Idle").WhenFloat("HorizontalAxis", Less, 0.1f).WhenFloat("HorizontalAxis", Greater, -0.1f);
        c.AddTransition("Walk", "Sprint").WhenBool("Sprint", true);
        c.AddTransition("Sprint", "Walk").WhenBool("Sprint", false);
        c.AddTransition("Sprint", "Idle").WhenFloat("HorizontalAxis", Less, 0.1f).WhenFloat("HorizontalAxis", Greater, -0.1f);
        // Each grounded locomotion state gets the same exits: the Jump trigger, falling off an
        // edge, and mounting a ladder.
        foreach (var ground in new[] { "Idle", "Walk", "Sprint" })
        {
            c.AddTransition(ground, "JumpUp").WhenTrigger("Jump");
            // Not grounded and not ascending covers walking off a ledge without a jump.
            c.AddTransition(ground, "JumpFall").WhenBool("Grounded", false).WhenBool("Ascending", false);
            c.AddTransition(ground, "Ladder_Idle").WhenBool("ClimbingLadder", true);
        }
        // JumpUp ends when ascent stops, and Grounded then picks between JumpFall and Idle.
        c.AddTransition("JumpUp", "JumpFall").WhenBool("Ascending", false).WhenBool("Grounded", false);
        c.AddTransition("JumpUp", "Idle").WhenBool("Ascending", false).WhenBool("Grounded", true);
        c.AddTransition("JumpFall", "Idle").WhenBool("Grounded", true);
        c.AddTransition("JumpUp", "Hanging").WhenTrigger("LedgeGrab");
        c.AddTransition("JumpFall", "Hanging").WhenTrigger("LedgeGrab");
        c.AddTransition("Hanging", "PullingUp").WhenTrigger("PullUpStart");
        c.AddTransition("Hanging", "JumpFall").WhenTrigger("LetGo");
        c.AddTransition("PullingUp", "Idle").WhenTrigger("PullUpFinished");
        // LadderMovement values as the transitions use them: 1 climbs up, -1 climbs down, 0 holds
        // still (236) and 2 starts the pull-up (238).
        c.AddTransition("Ladder_Idle", "Ladder_Up").WhenInt("LadderMovement", Equals, 1);
        c.AddTransition("Ladder_Idle", "Ladder_Down").WhenInt("LadderMovement", Equals, -1);
        c.AddTransition("Ladder_Up", "Ladder_Down").WhenInt("LadderMovement", Equals, -1);
        c.AddTransition("Ladder_Down", "Ladder_Up").WhenInt("LadderMovement", Equals, 1);
        foreach (var climb in new[] { "Ladder_Up", "Ladder_Down" })
            c.AddTransition(climb, "Ladder_Idle").WhenInt("LadderMovement", Equals, 0);
        // The pull-up is reachable only from Ladder_Idle or Ladder_Up, never from Ladder_Down.
        foreach (var climb in new[] { "Ladder_Idle", "Ladder_Up" })
            c.AddTransition(climb, "Ladder_PullingUp").WhenInt("LadderMovement", Equals, 2);
        foreach (var climb in new[] { "Ladder_Idle", "Ladder_Up", "Ladder_Down" })
            c.AddTransition(climb, "Idle").WhenBool("ClimbingLadder", false);
        // Carries no condition: the state leaves once its clip has played through once (exit time
        // 1).
        c.AddTransition("Ladder_PullingUp", "Idle").AtExitTime(1f);
        // The Webbed state is entered from any state on the WebCaught trigger and exits only when
        // Web turns false.
        c.AddAnyStateTransition("Webbed").WhenTrigger("WebCaught");
        c.AddTransition("Webbed", "Idle").WhenBool("Web", false);
        // With canTransitionToSelf off, the Dead state is not re-entered on every frame while
        // Alive stays false.
        c.AddAnyStateTransition("Dead").WhenBool("Alive", false).canTransitionToSelf = false;
        c.AddTransition("Dead", "Idle").WhenBool("Alive", true);

        // Hands layer.
        Add<IdleState>("Idle", State.Idle, 1, Anim("hands_idle", Slot.Hands));
        // Priorities are 1 for the gun draw and 2 for reload and heal. The heal action alone sets
        // NotifyAboutEnd on the hands layer, and it exits only on the AnimationEnd trigger at 259.
        Add<PlayerAimingState>("Aiming", State.Aiming, 1, Anim("gun_draw", Slot.Hands, 1, reselect: false));
        Add<PlayerStateBase>("Reloading", State.Reloading, 1, Anim("reload", Slot.Hands, 2, reselect: false));
        Add<PlayerStateBase>("HealthPotionAction", State.HealthPotionAction, 1, Anim("heal_action", Slot.Hands, 2, reselect: false, notifyEnd: true));
        // The trailing 1 places these transitions on the Hands layer, where this "Idle" is the
        // hands idle state.
        c.AddTransition("Idle", "Aiming", 1).WhenBool("Aiming", true);
        c.AddTransition("Aiming", "Idle", 1).WhenBool("Aiming", false);
        foreach (var from in new[] { "Idle", "Aiming" })
            c.AddTransition(from, "Reloading", 1).WhenTrigger("Reload");
        // Reload exits once ReloadState is false, and the Aiming bool chooses whether it returns
        // to Aiming or Idle.
        c.AddTransition("Reloading", "Aiming", 1).WhenBool("ReloadState", false).WhenBool("Aiming", true);
        c.AddTransition("Reloading", "Idle", 1).WhenBool("ReloadState", false).WhenBool("Aiming", false);
        c.AddTransition("Idle", "HealthPotionAction", 1).WhenTrigger("PotionTrigger");
        c.AddTransition("HealthPotionAction", "Idle", 1).WhenTrigger("AnimationEnd");

        // The arena's body states: battle idle; the drawn knife's idle and its attack; the dynamite drawn, then thrown.
        Add<PlayerStateBase>("Idle_BA", State.Idle_BA, 0, Anim("battle_idle", Slot.Body));
        // Battle idle can be entered only from the body Idle state.
        c.AddTransition("Idle", "Idle_BA").WhenBool("BattleEntered", true);
        c.AddTransition("Idle_BA", "Idle").WhenBool("BattleEntered", false);
        // Unlike Idle, battle idle goes to Walk on the axis alone, with no Grounded check.
        c.AddTransition("Idle_BA", "Walk").WhenFloat("HorizontalAxis", Greater, 0.1f);
        c.AddTransition("Idle_BA", "Walk").WhenFloat("HorizontalAxis", Less, -0.1f);
        Add<PlayerStateBase>("MeleeAttackIdle", State.MeleeAttackIdle, 0, Anim("melee_idle", Slot.Body));
        // The attack animation has priority 1, is not reselected and reports its end; the
        // AnimationEnd trigger at 272 returns it to MeleeAttackIdle.
        Add<PlayerStateBase>("MeleeAttack", State.MeleeAttack, 0, Anim("melee_attack", Slot.Body, 1, false, true));
        // Both the melee states and the dynamite states below are entered only from Idle_BA.
        c.AddTransition("Idle_BA", "MeleeAttackIdle").WhenBool("MeleeState", true);
        c.AddTransition("MeleeAttackIdle", "MeleeAttack").WhenTrigger("MeleeAttack");
        c.AddTransition("MeleeAttackIdle", "Idle_BA").WhenBool("MeleeState", false);
        c.AddTransition("MeleeAttack", "MeleeAttackIdle").WhenTrigger("AnimationEnd");
        Add<PlayerStateBase>("DynamiteAiming", State.DynamiteAiming, 0, Anim("dynamite_idle", Slot.Body));
        // The throw does not report its end. It exits only when the DynamiteThrow bool turns false
        // (278).
        Add<PlayerStateBase>("DynamiteThrow", State.DynamiteThrow, 0, Anim("dynamite_action", Slot.Body, 1, false));
        c.AddTransition("Idle_BA", "DynamiteAiming").WhenBool("DynamiteDrawn", true);
        c.AddTransition("DynamiteAiming", "DynamiteThrow").WhenBool("DynamiteThrow", true);
        c.AddTransition("DynamiteAiming", "Idle_BA").WhenBool("DynamiteDrawn", false);
        c.AddTransition("DynamiteThrow", "Idle_BA").WhenBool("DynamiteThrow", false);

        // The Animator starts disabled: PlayerStateSystemHub enables it once its states are registered (StateMachineSystemHub.Start).
        var go = Obj("StateMachine", p.transform);
        // Same clock key as the root's Timeline.
        go.AddComponent<Timeline>().globalClockKey = "Player";
        var animator = go.AddComponent<Animator>();
        animator.runtimeAnimatorController = c;
        animator.enabled = false;
        // The hub gets the Animator, the skeleton it drives, and the PlayerAnimationHub added to
        // the skeleton object at 163, found here by GetComponent.
        var states = go.AddComponent<PlayerStateSystemHub>();
        states.Animator = animator;
        states.AnimationTarget = skeleton;
        states.AnimationHub = skeleton.GetComponent<PlayerAnimationHub>();
        // Closes the two-way link: the animation hub now points back to this state hub.
        states.AnimationHub.PlayerStateHub = states;
    }
}
