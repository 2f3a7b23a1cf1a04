// The player prefab's parts that FirstScene.BuildPlayerPrefab leaves out, as the game's code requires them (GetComponent calls,
// the events its components ask each other, RequireComponent): ground and ledge sensors, ladder/interact handling, aiming,
// the state machine (PlayerStateSystemHub with its Animator controller, built in code since controller assets are data) and
// the Spine skeleton with its animation hub, IK bones and attachments. The feet are the pivot (the ladder and ledge code
// place the player by its feet). Also fills the asset fields the player's code reads that the host's assets leave out: the
// revolver's shot prefab and attachment names, a knife (AttachmentController attaches the melee weapon), the skills' aim points.
using System.Collections.Generic;
using System.Linq;
using Chronos;
using Spine;
using Spine.Unity;
using UnityEngine;
using static Assets;
using Slot = PlayerAnimationHub.AnimationSlotType;
using State = PlayerStateSystemHub.StateNames;

public static partial class FirstScene
{
    static void CompletePlayerPrefab(GameObject p)
    {
        var box = p.GetComponent<BoxCollider2D>();
        box.offset = new Vector2(0f, box.size.y / 2f);
        p.GetComponent<Health>().HitShakePreset = "";
        var move = p.GetComponent<PlayerControllerMovement>();
        move.HighJumpHeight = 3f;
        move.LadderPullUpKeyframes = new List<EnemyActor.AnimationKeyFrame>
        {
            new EnemyActor.AnimationKeyFrame { Position = new Vector2(0f, 0.5f), Frame = 6 },
            new EnemyActor.AnimationKeyFrame { Position = new Vector2(0.4f, 0.4f), Frame = 12 },
            new EnemyActor.AnimationKeyFrame { Position = new Vector2(0.6f, 0.1f), Frame = 18 },
        };
        p.AddComponent<PhysicsSensors>();
        var swapper = p.AddComponent<PlayerColliderSwapper>();
        swapper.PlayerCollider = box;
        swapper.StandingSetting = new PlayerColliderSwapper.Collider2DSetting { Offset = box.offset, Size = box.size };
        swapper.CrouchSetting = new PlayerColliderSwapper.Collider2DSetting { Offset = new Vector2(0f, 0.6f), Size = new Vector2(box.size.x, 1.2f) };
        swapper.HangingSetting = new PlayerColliderSwapper.Collider2DSetting { Offset = box.offset, Size = box.size };
        var ledge = p.AddComponent<LedgeGrab>();
        ledge.PlayerScript = true; ledge.WaitForTransitionAnimationToFinish = true;
        ledge.GrabTreshold = 0.6f; ledge.MinimumHeight = 1f; ledge.PullUpLength = 3.2f;
        ledge.CharacterHeight = box.size.y; ledge.CharacterWidth = box.size.x;
        ledge.PlayerMovementScript = move; ledge.CharacterCollider = box; ledge.CharacterObject = p.transform;
        p.AddComponent<PlayerInteractHandler>();

        var skeleton = BuildPlayerSkeleton(p, out var ik);
        ledge.SkeletonAnim = skeleton;
        BuildPlayerStateMachine(p, skeleton);

        var weapons = p.GetComponent<WeaponController>();
        var aim = p.AddComponent<AimingControl>();
        aim.WeaponControl = weapons;
        aim.StandingSetting = new AimingControl.AimingSetting();
        aim.CrouchSetting = new AimingControl.AimingSetting();
        aim.CoverSetting = new AimingControl.AimingSetting();
        aim.TargetingLine = Obj("TargetingLine", ik.GunTipTrans, typeof(LineRenderer)).GetComponent<LineRenderer>();
        aim.TargetingCircle = Obj("TargetingCircle", p.transform, typeof(LineRenderer)).GetComponent<LineRenderer>();
        aim.TargetingSprite = Obj("TargetingSprite", ik.GunTipTrans, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        foreach (var go in new[] { aim.TargetingLine.gameObject, aim.TargetingCircle.gameObject, aim.TargetingSprite.gameObject }) go.SetActive(false);
        weapons.AimControl = aim;
        var knife = ScriptableObject.CreateInstance<MeleeWeaponBasic>();
        knife.name = knife.Tag = "Knife"; knife.WeaponName = "Knife"; knife.AttachmentName = "knife"; knife.AimAttachmentName = "knife_tip";
        knife.MaxAmmo = -1; knife.Damage = 1; knife.Default = knife.Purchased = true;
        weapons.MeleeWeapon = knife;
        CompleteWeapon((ColtWeapon)weapons.PrimaryWeapon);
        // The skill assets' aiming fields as a serialized asset holds them: the gun skills aim from the revolver's tip.
        var skills = p.GetComponent<SkillControl>();
        foreach (var s in skills.GoodSkills.Concat(skills.BadSkills).Concat(skills.UglySkills))
        {
            s.AimPointAttachmentName = "<copy_primary>";
            s.AimSetting ??= new AimingControl.AimingSetting();
        }
        if (weapons.ExplosiveWeapon != null)
        {
            weapons.ExplosiveWeapon.AttachmentName = "dynamite";
            weapons.ExplosiveWeapon.AimAttachmentName = "dynamite_tip";
        }
    }

    // The revolver's shot: a bullet flying from the gun tip (a trigger on a body without gravity), and the attachment names.
    static void CompleteWeapon(ColtWeapon gun)
    {
        gun.AttachmentName = "six_shooter"; gun.AimAttachmentName = "six_shooter_tip";
        gun.CameraShakePreset = ""; gun.MuzzleFlashAnimation = ""; gun.SmokeAnimationName = "";
        gun.ShotForce = 1500f;
        var shot = Engine.CreatePrefab("Bullet", typeof(Rigidbody2D), typeof(CircleCollider2D));
        shot.AddComponent<Timeline>().globalClockKey = "DynamicObjects";
        shot.GetComponent<Rigidbody2D>().gravityScale = 0f;
        var c = shot.GetComponent<CircleCollider2D>();
        c.radius = 0.1f; c.isTrigger = true;
        shot.AddComponent<Bullet>();
        gun.ShotPrefab = shot;
    }

    // ---- Spine skeleton: animations with the events the animation hub reads, the attachment slots and the IK bones ----

    static SkeletonAnimation BuildPlayerSkeleton(GameObject p, out SkeletonBonesIK ik)
    {
        var asset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
        asset.name = "Jack_SkeletonData";
        var data = asset.GetSkeletonData(true);
        foreach (var (clip, seconds) in new[] { ("idle", 1f), ("walk", 0.8f), ("sprint", 0.6f), ("jump_up", 0.4f), ("jump_fall", 0.4f),
            ("ladder_idle", 1f), ("ladder_up", 0.667f), ("ladder_down", 0.667f), ("ladder_pull_up", 0.6f), ("webbed", 1f), ("death", 1f),
            ("hands_idle", 1f), ("heal_action", 0.5f) })
            data.AddAnimation(clip, seconds);
        data.AddAnimation("ledge_grab", 0.3f).AddEvent(0.3f, "grab_end");
        data.AddAnimation("pull_up", 0.7f).AddEvent(0.667f, "ledge_grab_finish");
        data.AddAnimation("gun_draw", 0.25f).AddEvent(0.25f, "gun_draw_finish");
        data.AddAnimation("reload", 0.5f).AddEvent(0.4f, "reloaded").AddEvent(0.5f, "reload_finish");
        data.AddPathConstraint("aim_path").PositionMode = PositionMode.Percent;
        var skin = data.DefaultSkin;
        void SlotWith(string slot, params Attachment[] attachments)
        {
            int i = data.AddSlot(slot).Index;
            foreach (var a in attachments) skin.SetAttachment(i, a.Name, a);
        }
        // Placeholders stand for the weapon images; the gun tips are the points the shot leaves from.
        SlotWith("weapon_drawn", new PointAttachment("six_shooter"), new PointAttachment("knife"), new PointAttachment("dynamite"));
        SlotWith("gun_holstered", new PointAttachment("six_shooter_holster"));
        SlotWith("knife", new PointAttachment("knife"));
        SlotWith("guntips", new PointAttachment("six_shooter_tip", 0.6f, 0f), new PointAttachment("knife_tip", 0.3f, 0f), new PointAttachment("dynamite_tip", 0.2f, 0f));

        var go = Obj("Skeleton", p.transform);
        var anim = go.AddComponent<SkeletonAnimation>();
        anim.skeletonDataAsset = asset;
        var utility = go.AddComponent<SkeletonUtility>();
        utility.skeletonRenderer = anim;
        SkeletonUtilityBone Bone(string name, Transform parent, float x, float y)
        {
            var b = Obj(name, parent);
            b.transform.localPosition = new Vector3(x, y, 0f);
            return b.AddComponent<SkeletonUtilityBone>();
        }
        ik = go.AddComponent<SkeletonBonesIK>();
        ik.SkeletonUtility = utility;
        ik.HipBone = Bone("hip", go.transform, 0f, 0.9f);
        ik.HeadBone = Bone("head", go.transform, 0f, 1.6f);
        ik.AimPivotBone = Bone("aim_pivot", go.transform, 0f, 1.3f);
        ik.WeaponSlotBone = Bone("weapon_slot", go.transform, 0.2f, 1.2f);
        ik.GunHandBone = Bone("gun_hand", go.transform, 0.2f, 1.2f);
        ik.GunTip = Bone("gun_tip", ik.GunHandBone.transform, 0.6f, 0f);
        ik.GunTipTrans = ik.GunTip.transform;
        ik.HandRightTarget = Bone("hand_right_target", ik.GunHandBone.transform, 0f, 0f);
        ik.HandLeftTarget = Bone("hand_left_target", go.transform, -0.1f, 1.1f);
        go.AddComponent<AttachmentController>();
        var hub = go.AddComponent<PlayerAnimationHub>();
        hub.AnimationObject = anim;
        return anim;
    }

    // ---- the state machine: two layers (body, hands) whose states carry the animations the hub plays ----

    static PlayerStateBase.AnimationInfo Anim(string name, Slot slot, int priority = 0, bool reselect = true, bool notifyEnd = false)
        => new PlayerStateBase.AnimationInfo { AnimationName = name, AnimationName2 = "", Priority = priority, ReselectAnimation = reselect, NotifyAboutEnd = notifyEnd, AnimationType = slot };

    static void BuildPlayerStateMachine(GameObject p, SkeletonAnimation skeleton)
    {
        var c = new RuntimeAnimatorController { name = "Jack_States" };
        c.AddParameter("Alive", AnimatorControllerParameterType.Bool, 1f);
        c.AddLayer("Hands", 1f);
        void Add<T>(string name, State state, int layer, PlayerStateBase.AnimationInfo anim) where T : PlayerStateBase
        {
            c.AddState(name, 1f, false, null, layer);
            var s = c.AddBehaviour<T>(name, layer);
            s.StateName = state;
            s.SkeletonAnimationAsset = skeleton.skeletonDataAsset;
            s.BodyAnimations = anim.AnimationType == Slot.Body ? new[] { anim } : new PlayerStateBase.AnimationInfo[0];
            s.StateHandsAnimations = anim.AnimationType == Slot.Hands ? new[] { anim } : new PlayerStateBase.AnimationInfo[0];
            s.IntoAnimations = new PlayerStateBase.IntoAnimationInfo[0];
            s.SlotClearings = new PlayerStateBase.AnimationSlotClearing[0];
            s.WeaponSlotRefresh = new PlayerStateBase.WeaponAttachmentRefreshField[0];
        }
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
        c.AddTransition("Idle", "Walk").WhenFloat("HorizontalAxis", Greater, 0.1f).WhenBool("Grounded", true);
        c.AddTransition("Idle", "Walk").WhenFloat("HorizontalAxis", Less, -0.1f).WhenBool("Grounded", true);
        c.AddTransition("Walk", "Idle").WhenFloat("HorizontalAxis", Less, 0.1f).WhenFloat("HorizontalAxis", Greater, -0.1f);
        c.AddTransition("Walk", "Sprint").WhenBool("Sprint", true);
        c.AddTransition("Sprint", "Walk").WhenBool("Sprint", false);
        c.AddTransition("Sprint", "Idle").WhenFloat("HorizontalAxis", Less, 0.1f).WhenFloat("HorizontalAxis", Greater, -0.1f);
        foreach (var ground in new[] { "Idle", "Walk", "Sprint" })
        {
            c.AddTransition(ground, "JumpUp").WhenTrigger("Jump");
            c.AddTransition(ground, "JumpFall").WhenBool("Grounded", false).WhenBool("Ascending", false);
            c.AddTransition(ground, "Ladder_Idle").WhenBool("ClimbingLadder", true);
        }
        c.AddTransition("JumpUp", "JumpFall").WhenBool("Ascending", false).WhenBool("Grounded", false);
        c.AddTransition("JumpUp", "Idle").WhenBool("Ascending", false).WhenBool("Grounded", true);
        c.AddTransition("JumpFall", "Idle").WhenBool("Grounded", true);
        c.AddTransition("JumpUp", "Hanging").WhenTrigger("LedgeGrab");
        c.AddTransition("JumpFall", "Hanging").WhenTrigger("LedgeGrab");
        c.AddTransition("Hanging", "PullingUp").WhenTrigger("PullUpStart");
        c.AddTransition("Hanging", "JumpFall").WhenTrigger("LetGo");
        c.AddTransition("PullingUp", "Idle").WhenTrigger("PullUpFinished");
        c.AddTransition("Ladder_Idle", "Ladder_Up").WhenInt("LadderMovement", Equals, 1);
        c.AddTransition("Ladder_Idle", "Ladder_Down").WhenInt("LadderMovement", Equals, -1);
        c.AddTransition("Ladder_Up", "Ladder_Down").WhenInt("LadderMovement", Equals, -1);
        foreach (var climb in new[] { "Ladder_Up", "Ladder_Down" })
            c.AddTransition(climb, "Ladder_Idle").WhenInt("LadderMovement", Equals, 0);
        foreach (var climb in new[] { "Ladder_Idle", "Ladder_Up" })
            c.AddTransition(climb, "Ladder_PullingUp").WhenInt("LadderMovement", Equals, 2);
        foreach (var climb in new[] { "Ladder_Idle", "Ladder_Up", "Ladder_Down" })
            c.AddTransition(climb, "Idle").WhenBool("ClimbingLadder", false);
        c.AddTransition("Ladder_PullingUp", "Idle").AtExitTime(1f);
        c.AddAnyStateTransition("Webbed").WhenTrigger("WebCaught");
        c.AddTransition("Webbed", "Idle").WhenBool("Web", false);
        c.AddAnyStateTransition("Dead").WhenBool("Alive", false).canTransitionToSelf = false;
        c.AddTransition("Dead", "Idle").WhenBool("Alive", true);

        // Hands layer.
        Add<IdleState>("Idle", State.Idle, 1, Anim("hands_idle", Slot.Hands));
        Add<PlayerAimingState>("Aiming", State.Aiming, 1, Anim("gun_draw", Slot.Hands, 1, reselect: false));
        Add<PlayerStateBase>("Reloading", State.Reloading, 1, Anim("reload", Slot.Hands, 2, reselect: false));
        Add<PlayerStateBase>("HealthPotionAction", State.HealthPotionAction, 1, Anim("heal_action", Slot.Hands, 2, reselect: false, notifyEnd: true));
        c.AddTransition("Idle", "Aiming", 1).WhenBool("Aiming", true);
        c.AddTransition("Aiming", "Idle", 1).WhenBool("Aiming", false);
        foreach (var from in new[] { "Idle", "Aiming" })
            c.AddTransition(from, "Reloading", 1).WhenTrigger("Reload");
        c.AddTransition("Reloading", "Aiming", 1).WhenBool("ReloadState", false).WhenBool("Aiming", true);
        c.AddTransition("Reloading", "Idle", 1).WhenBool("ReloadState", false).WhenBool("Aiming", false);
        c.AddTransition("Idle", "HealthPotionAction", 1).WhenTrigger("PotionTrigger");
        c.AddTransition("HealthPotionAction", "Idle", 1).WhenTrigger("AnimationEnd");

        // The Animator starts disabled: PlayerStateSystemHub enables it once its states are registered (StateMachineSystemHub.Start).
        var go = Obj("StateMachine", p.transform);
        go.AddComponent<Timeline>().globalClockKey = "Player";
        var animator = go.AddComponent<Animator>();
        animator.runtimeAnimatorController = c;
        animator.enabled = false;
        var states = go.AddComponent<PlayerStateSystemHub>();
        states.Animator = animator;
        states.AnimationTarget = skeleton;
        states.AnimationHub = skeleton.GetComponent<PlayerAnimationHub>();
        states.AnimationHub.PlayerStateHub = states;
    }
}
