// The first scene's story screens under the gameplay UI hub: the bounty board, the dead-or-alive decision and the dialogue panel;
// and the video cutscene player, which sits directly under the master hub because no UI hub passes its events
// (PlayerEntersCutsceneTriggerEvent, InputCutsceneSkipEvent) down.
using System;
using System.Reflection;
using GALDEVIO.Localization;
using GALDEVIO.UI;
using GALDEVIO.UI.DeadOrAlive;
using UnityEngine;
using UnityEngine.Video;
using static Assets;

public static partial class FirstScene
{
    static void BuildStoryScreens(Transform parent)
    {
        BuildBountyBoard(parent);
        BuildDeadOrAlive(parent);
        BuildDialogue(parent);
        // The cutscene player is given the topmost transform of the hierarchy rather than the UI
        // parent.
        BuildCutscenePlayer(parent.root);
    }

    static void BuildBountyBoard(Transform parent)
    {
        // The portrait image goes to the BountyBoardController. Every text goes to the
        // localization controller, with the take-bounty and exit tips each wrapped in a
        // one-element array.
        var go = ScreenObj("BountyBoardScreen", parent);
        var portrait = Img("Portrait", go.transform);
        var loc = go.AddComponent<BountyBoardLocalizationController>();
        Set(loc, "wantedDeadOrAliveText", Text("WantedDeadOrAlive", go.transform));
        Set(loc, "rewardText", Text("Reward", go.transform));
        Set(loc, "bountyTitleText", Text("Title", go.transform));
        Set(loc, "bountyDetailsText", Text("Details", go.transform));
        Set(loc, "bountyQuoteText", Text("Quote", go.transform));
        Set(loc, "bountyRewardAmmountText", Text("RewardAmount", go.transform));
        Set(loc, "takeBountyTexts", new[] { Text("TakeBounty", go.transform) });
        Set(loc, "exitTexts", new[] { Text("Exit", go.transform) });
        Set(go.AddComponent<BountyBoardController>(), "characterPortraitImg", portrait);
    }

    // The two halves of the decision (left alive, right dead) with their backgrounds, and the radial selector between them.
    static void BuildDeadOrAlive(Transform parent)
    {
        var go = ScreenObj("DeadOrAliveScreen", parent);
        var screen = go.AddComponent<DeadOrAliveScreenController>();
        Set(screen, "BackgroundImage", Img("Background", go.transform));
        Set(screen, "AliveImage", Img("Alive", go.transform));
        Set(screen, "DeadImage", Img("Dead", go.transform));
        var background = go.AddComponent<DeadOrAliveBackgroundController>();
        // Each side gets its own controller instance, so each has its own Enable bool. For
        // example, leftAnim switches between "AliveBackgroundDisabled" and
        // "AliveBackgroundEnabled" as Enable turns true or false. Each state is also tagged
        // Disabled or Enabled.
        foreach (var (field, side) in new[] { ("leftAnim", "AliveBackground"), ("rightAnim", "DeadBackground") })
        {
            var c = new RuntimeAnimatorController { name = side };
            c.AddState(side + "Disabled", 0.3f, tag: "Disabled");
            c.AddState(side + "Enabled", 0.3f, tag: "Enabled");
            c.AddTransition(side + "Disabled", side + "Enabled").WhenBool("Enable", true);
            c.AddTransition(side + "Enabled", side + "Disabled").WhenBool("Enable", false);
            Set(background, field, Animate(UI(side, go.transform), c));
        }
        var radialGO = UI("Radial", go.transform);
        var radial = radialGO.AddComponent<RadialDeadOrAliveController>();
        Set(radial, "selectorTran", UI("Selector", radialGO.transform).transform);
        Set(radial, "lightCircleImg", Img("LightCircle", radialGO.transform));
        // The radial selector's rotation smooth time is 0.1.
        Set(radial, "rotationSmoothTime", 0.1f);
        var loc = go.AddComponent<DeadOrAliveLocalizationController>();
        Set(loc, "decideTexts", new[] { Text("Decide", go.transform) });
        Set(loc, "stateText", Text("State", go.transform));
        Set(loc, "descriptionText", Text("Description", go.transform));
    }

    // The dialogue panel: Jack on the left, the other speakers in two right-side slots that take turns, names, text, tips.
    static void BuildDialogue(Transform parent)
    {
        // The dialogue panel is made with UI rather than ScreenObj.
        var go = UI("DialogueUI", parent);
        var panel = new RuntimeAnimatorController { name = "DialoguesPanel" };
        panel.AddState("DisabledDialoguesPanelState", 0.1f, tag: "Disabled");
        panel.AddState("EnablingDialoguesPanelAnim", 0.3f);
        panel.AddState("EnabledDialoguesPanelState", 0.1f, loop: true, tag: "Enabled");
        panel.AddState("DisablingDialoguesPanelAnim", 0.3f);
        // Only the two 0.3-long animation states get transitions here, and each moves on to its
        // settled state when it reaches its exit time.
        panel.AddTransition("EnablingDialoguesPanelAnim", "EnabledDialoguesPanelState").AtExitTime();
        panel.AddTransition("DisablingDialoguesPanelAnim", "DisabledDialoguesPanelState").AtExitTime();
        Animate(go, panel);
        var view = go.AddComponent<DialogueUIView>();
        go.AddComponent<DialogueUIController>();

        // One name controller is shared by both name texts, so the left and right names use the
        // same focus states and triggers.
        var nameAnim = Switch("CharacterName", "UnfocusedState", "Unfocused", "FocusedState", "Focused", "Focus", "Unfocus");
        var left = Text("LeftName", go.transform);
        var right = Text("RightName", go.transform);
        Animate(left.gameObject, nameAnim);
        Animate(right.gameObject, nameAnim);
        Set(view, "characterNameTextAnimTime", 0.3f);
        Set(view, "leftTalkingCharacterNameText", left);
        Set(view, "rightTalkingCharacterNameText", right);
        Set(view, "dialogueContentText", Text("Content", go.transform));
        Set(view, "buttonTipsFadingAnim", Animate(UI("ButtonTips", go.transform), Switch("DialogueTips", "TipsDisabled", "Disabled", "TipsEnabled", "Enabled", "Enable", "Disable")));

        var slots = UI("RightCharacters", go.transform);
        var content = new RuntimeAnimatorController { name = "RightCharacters" };
        // TalkingCharacter is a non-public nested type of DialogueUIView, so it is built through
        // reflection. The array is typed with it, so it fits the view's field.
        var talkingType = typeof(DialogueUIView).GetNestedType("TalkingCharacter", BindingFlags.NonPublic);
        var sprite = Switch("CharacterSprite", "InactiveCharacterSpriteState", "Inactive", "ActiveCharacterSpriteState", "Active", "Activate", "Deactivate");
        // Each talking character is an image whose animator uses the single shared sprite
        // controller.
        object Talking(string name, Transform at)
        {
            var t = Activator.CreateInstance(talkingType, true);
            var img = Img(name, at);
            Set(t, "CharacterImg", img);
            Set(t, "CharacterImgAnim", Animate(img.gameObject, sprite));
            return t;
        }
        var rights = Array.CreateInstance(talkingType, 2);
        for (int i = 0; i < rights.Length; i++)
        {
            // For slot 1, this adds state "Character001EnabledState" tagged "Enabled1", reached
            // from any state by the trigger "Character1Enable".
            content.AddState($"Character00{i}EnabledState", 0.3f, tag: "Enabled" + i);
            content.AddAnyStateTransition($"Character00{i}EnabledState").WhenTrigger($"Character{i}Enable");
            rights.SetValue(Talking("RightCharacter" + i, slots.transform), i);
        }
        Set(view, "rightCharactersContentAnim", Animate(slots, content));
        Set(view, "rightTalkingCharacters", rights);
        // Jack's character image sits directly under the dialogue panel, not in the
        // RightCharacters slots.
        Set(view, "leftTalkingCharacter", Talking("LeftCharacter", go.transform));
    }

    // Plays the clip on a box brought to the player, with the clip's sound through its own AudioSource.
    static void BuildCutscenePlayer(Transform root)
    {
        var go = Obj("CutscenePlayer", root);
        var player = go.AddComponent<VideoPlayer>();
        // The player waits to be started rather than playing on awake. Its AudioSource is on the
        // same object.
        player.playOnAwake = false;
        go.AddComponent<AudioSource>();
        var box = Obj("CutsceneBox", root);
        // The box is parked at (-1000, -1000, 0) until it is brought to the player.
        box.transform.position = new Vector3(-1000f, -1000f, 0f);
        player.renderMode = VideoRenderMode.MaterialOverride;
        // The box is handed to the CutsceneController as its CutsceneBox transform.
        go.AddComponent<CutsceneController>().CutsceneBox = box.transform;
    }
}
