/*
 * Holds the Good, Bad and Ugly skill arrays and turns star events into skill levels. The selected
 * path and the acquired star total live on the current profile in GameControl, and each path's
 * learning curve records every level gained, in order, so SetStars can later undo steps by popping
 * it. Used stars are never stored; GetUsedStars recounts them from skill levels each time. Start
 * registers the singleton and resets every skill to NotLearned.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SkillManager : MyBehaviour
{
    private static SkillManager singleton;

    /// <summary>
    /// Assigning a different manager destroys the previous one, so the last to start wins; reading
    /// returns null before any Start has run.
    /// </summary>
    public static SkillManager Instance
    {
        get => singleton;
        set
        {
            if (singleton != null && singleton != value)
            {Destroy(singleton);}
            singleton = value;
        }
    }

    public SkillControl.SkillPath SelectedPath
    {
        get => GameControl.Instance.CurrentProfile.SelectedPath;
        set => GameControl.Instance.CurrentProfile.SelectedPath = value;
    }

    public GUIControl.GameViewMode ViewMode;
    public SkillControl PlayerSkillControl;

    public SkillBase[] GoodSkills;
    public SkillBase[] BadSkills;
    public SkillBase[] UglySkills;

    /// <summary>
    /// Unselected or any other value yields null; SetStars reads this only after a real path's
    /// curve was found.
    /// </summary>
    public SkillBase[] CurrentSkills
    {
        get
        {
            switch (SelectedPath)
            {
                case SkillControl.SkillPath.Bad:
                    return BadSkills;
                case SkillControl.SkillPath.Good:
                    return GoodSkills;
                case SkillControl.SkillPath.Ugly:
                    return UglySkills;
                default:
                    return null;
            }
        }
    }
    public override void Start()
    {
        base.Start();
        Instance = this;
        InitializeSkills();
    }
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<GameViewChangeEvent>(OnGameViewChange);
        Subscribe<RequestSkillsEvent>(OnSkillsRequest);
        Subscribe<AddStarToSkillEvent>(OnSkillLearn);
        Subscribe<AddStarsToPlayerEvent>(OnAddStar);
    }

    /// <summary>
    /// Only raises the acquired total; unassigned stars are always derived later as this total
    /// minus the recount of used ones.
    /// </summary>
    private void OnAddStar(EventContextBase context)
    {
        IntEventContext ctx = context as IntEventContext;
        GameControl.Instance.CurrentProfile.AquiredSkillPoints += ctx.IntValue;
    }

    /// <summary>
    /// Accepts either a skill or a path plus order; the two branches differ only in how the missing
    /// half is resolved. A failed CanStarBeAdded, which also covers a skill that could not be
    /// found, returns before anything changes; otherwise the skill's path becomes the selected
    /// path.
    /// </summary>
    private void OnSkillLearn(EventContextBase context)
    {
        AddStarToSkillEventContext ctx = context as AddStarToSkillEventContext;

        if (ctx.Skill == null)
        {
            ctx.Skill = GetSkill(ctx.Path, ctx.SkillOrder);

            // Counted before the level rises, so adding one further down gives the new total
            // without rescanning.
            int usedStars = GetUsedStars(ctx.Path);

            if (!CanStarBeAdded(ctx.Skill))
            {return;}

            if (ctx.Skill.CurrentLevel < ctx.Skill.MaxLevel)
            {
                ctx.Skill.CurrentLevel++;

                // Each entry stores the level just reached, which FixStack later undoes by
                // subtracting one.
                List<PlayerProfileScript.SkillLevelPair> learningCurve =
                    (ctx.Path == SkillControl.SkillPath.Bad)?GameControl.Instance.CurrentProfile.BadLearningCurve:
                    (ctx.Path == SkillControl.SkillPath.Good)?GameControl.Instance.CurrentProfile.GoodLearningCurve:
                    (ctx.Path == SkillControl.SkillPath.Ugly)?GameControl.Instance.CurrentProfile.UglyLearningCurve:null;

                if (learningCurve != null)
                {
                    learningCurve.Add(
                        new PlayerProfileScript.SkillLevelPair()
                        {
                            SkillTag = ctx.Skill.Tag,
                            Level = (int)ctx.Skill.CurrentLevel
                        }
                    );
                }
            }

            SelectedPath = ctx.Path;

            usedStars += 1;

            RequestSkillsEventContext iCtx = new RequestSkillsEventContext(this, SelectedPath);
            // CanStarBeAdded required used stars below the acquired total, so after adding one
            // this is never negative. Example: 5 acquired and 3 used before learning report 4
            // assigned and 1 unassigned.
            iCtx.UnassignedStars = GameControl.Instance.CurrentProfile.AquiredSkillPoints - usedStars;
            iCtx.AssignedStars = usedStars;
            iCtx.GoodSkills = GoodSkills;
            iCtx.BadSkills = BadSkills;
            iCtx.UglySkills = UglySkills;

            Notify<UpdateSkillDataEvent>(iCtx);
        }
        else
        { 
            ctx.Path = GetPathFromSkill(ctx.Skill);

            int usedStars = GetUsedStars(ctx.Path);

            if (!CanStarBeAdded(ctx.Skill))
            {return;}

            if (ctx.Skill.CurrentLevel < ctx.Skill.MaxLevel)
            {
                ctx.Skill.CurrentLevel++;

                List<PlayerProfileScript.SkillLevelPair> learningCurve =
                    (ctx.Path == SkillControl.SkillPath.Bad)?GameControl.Instance.CurrentProfile.BadLearningCurve:
                    (ctx.Path == SkillControl.SkillPath.Good)?GameControl.Instance.CurrentProfile.GoodLearningCurve:
                    (ctx.Path == SkillControl.SkillPath.Ugly)?GameControl.Instance.CurrentProfile.UglyLearningCurve:null;

                if (learningCurve != null)
                {
                    learningCurve.Add(
                        new PlayerProfileScript.SkillLevelPair()
                        {
                            SkillTag = ctx.Skill.Tag,
                            Level = (int)ctx.Skill.CurrentLevel
                        }
                    );
                }
            }

            SelectedPath = ctx.Path;

            usedStars += 1;

            RequestSkillsEventContext iCtx = new RequestSkillsEventContext(this, SelectedPath);
            iCtx.UnassignedStars = GameControl.Instance.CurrentProfile.AquiredSkillPoints - usedStars;
            iCtx.AssignedStars = usedStars;
            iCtx.GoodSkills = GoodSkills;
            iCtx.BadSkills = BadSkills;
            iCtx.UglySkills = UglySkills;

            Notify<UpdateSkillDataEvent>(iCtx);
        }

        // Shows on the player the Spine attachments listed for the level just reached; entries for
        // other levels are skipped.
        if (ctx.Skill != null)
        {
            for (int i = 0; i < ctx.Skill.Visuals.Count; i++)
            {
                SkillBase.SkillAttachement attachment = ctx.Skill.Visuals[i];
                if (attachment.Level == ctx.Skill.CurrentLevel)
                {
                    Notify<SetAttachmentEvent>(new SpineAttachmentEventContext(this, attachment.SlotName, attachment.AttachementName, GameControl.Instance.Player));
                }
            }
        }
    }


    /// <summary>
    /// Answers in place by filling the caller's context rather than sending a reply. An Unselected
    /// request falls back to the stored path, and unassigned stars are clamped at zero because
    /// SetStars can write a total below the used count.
    /// </summary>
    private void OnSkillsRequest(EventContextBase context)
    {
        RequestSkillsEventContext ctx = context as RequestSkillsEventContext;
        if (ctx.CurrentPath == SkillControl.SkillPath.Unselected)
        {ctx.CurrentPath = SelectedPath;}

        int usedStars = GetUsedStars(ctx.CurrentPath);

        ctx.UnassignedStars = GameControl.Instance.CurrentProfile.AquiredSkillPoints - usedStars;

        if (ctx.UnassignedStars < 0)
        {ctx.UnassignedStars = 0;}

        ctx.AssignedStars = usedStars;

        ctx.GoodSkills = GoodSkills;
        ctx.BadSkills = BadSkills;
        ctx.UglySkills = UglySkills;
    }
    private void OnGameViewChange(EventContextBase context)
    {
        GameViewChangeEventContext change = context as GameViewChangeEventContext;
        ViewMode = change.CurrentGameViewMode;
    }

    /// <summary>
    /// topStack 0 clears the path choice and empties all three learning curves, restoring each
    /// recorded skill; any other value trims only the selected path's curve to topStack entries.
    /// With no path selected nothing is unwound. In every case the acquired total is then
    /// overwritten.
    /// </summary>
    public void SetStars(int totalStars, int topStack)
    {
        List<PlayerProfileScript.SkillLevelPair> learningCurve =
                    (SelectedPath == SkillControl.SkillPath.Bad)?GameControl.Instance.CurrentProfile.BadLearningCurve:
                    (SelectedPath == SkillControl.SkillPath.Good)?GameControl.Instance.CurrentProfile.GoodLearningCurve:
                    (SelectedPath == SkillControl.SkillPath.Ugly)?GameControl.Instance.CurrentProfile.UglyLearningCurve:null;

        if (learningCurve != null)
        {
            if (topStack == 0)
            {
                SelectedPath = SkillControl.SkillPath.Unselected;

                FixStack(GameControl.Instance.CurrentProfile.GoodLearningCurve, 0, GoodSkills);
                FixStack(GameControl.Instance.CurrentProfile.BadLearningCurve, 0, BadSkills);
                FixStack(GameControl.Instance.CurrentProfile.UglyLearningCurve, 0, UglySkills);
            }
            else
            {
                SkillBase[] currentSkills = CurrentSkills;
                FixStack(learningCurve, topStack, currentSkills);
            }
        }

        GameControl.Instance.CurrentProfile.AquiredSkillPoints = totalStars;
    }
    /// <summary>
    /// Pops from the end until topStack entries remain, setting each matching skill one level below
    /// the recorded one, so later steps are undone first. Example: [A:1, B:1, A:2] with topStack 1
    /// pops A:2 (A back to LevelOne), then B:1 (B to NotLearned), leaving [A:1].
    /// </summary>
    public void FixStack(List<PlayerProfileScript.SkillLevelPair> stack, int topStack, SkillBase[] skills)
    {
        while (topStack < stack.Count)
        {
            PlayerProfileScript.SkillLevelPair pair = stack[stack.Count-1];

            for (int i = 0; i < skills.Length; i++)
            {
                if (string.Compare(skills[i].Tag, pair.SkillTag) == 0)
                {
                    skills[i].CurrentLevel = (SkillBase.SkillLevel)(pair.Level - 1);
                    break;
                }
            }
            
            stack.RemoveAt(stack.Count-1);
        }

        // The profile arrives through the event context, filled by whichever handler answers; each
        // skill's level is then written into SkillsLevel by tag, and tags missing from it are only
        // logged, never added.
        RequestProfileEventContext ctx = new RequestProfileEventContext(this, -1);
        Notify<CurrentProfileRequestEvent>(ctx);

        for (int i = 0; i < skills.Length; i++)
        {
            if (ctx.Profile.SkillsLevel.ContainsKey(skills[i].Tag))
            {
                ctx.Profile.SkillsLevel[skills[i].Tag] = skills[i].CurrentLevel;
            }
            else
            {
                Debug.Log("Some skill was not found in learned dictionary.");
            }
        }
    }
    /// <summary>
    /// Stars are counted per path against the single acquired total. Example: 4 acquired and 3 used
    /// in the path allow a star when SkillLevelNeeded is 3 but not when it is 4.
    /// </summary>
    public bool CanStarBeAdded(SkillBase skill)
    {
        SkillControl.SkillPath path = GetPathFromSkill(skill);

        int usedStars = GetUsedStars(path);

        return skill != null && skill.CurrentLevel != SkillBase.SkillLevel.LevelTwo &&
                        usedStars < GameControl.Instance.CurrentProfile.AquiredSkillPoints &&
                        (usedStars >= skill.SkillLevelNeeded);
    }
    /// <summary>
    /// Example: levels LevelOne, LevelTwo and NotLearned count 1 + 2 + 0 = 3; an unrecognised path
    /// counts 0.
    /// </summary>
    public int GetUsedStars(SkillControl.SkillPath path)
    {
        SkillBase[] skills =
            (path == SkillControl.SkillPath.Bad)?BadSkills:
            (path == SkillControl.SkillPath.Good)?GoodSkills:
            (path == SkillControl.SkillPath.Ugly)?UglySkills:null;
        if (skills == null)
        {return 0;}


        int usedStars = 0;
        for (int i = 0; i < skills.Length; i++)
        {
            usedStars += 
                (skills[i].CurrentLevel == SkillBase.SkillLevel.LevelOne)?1:
                (skills[i].CurrentLevel == SkillBase.SkillLevel.LevelTwo)?2:0;
        }
        return usedStars;
    }

    /// <summary>
    /// Returns the first skill with that Order, or null when the path is not one of the three or
    /// nothing matches.
    /// </summary>
    public SkillBase GetSkill(SkillControl.SkillPath path, int order)
    {
        SkillBase[] skills = 
            (path == SkillControl.SkillPath.Bad)?BadSkills:
            (path == SkillControl.SkillPath.Good)?GoodSkills:
            (path == SkillControl.SkillPath.Ugly)?UglySkills:null;
        if (skills == null)
        {return null;}
        


        for (int i = 0; i < skills.Length; i++)
        {
            if (skills[i].Order == order)
            {return skills[i];}
        }

        return null;
    }

    /// <summary>
    /// Checks Good, then Bad, then Ugly, so an asset placed in several arrays is reported under the
    /// first.
    /// </summary>
    public SkillControl.SkillPath GetPathFromSkill(SkillBase skill)
    {
        if (GoodSkills.Contains(skill))
        {return SkillControl.SkillPath.Good;}
        if (BadSkills.Contains(skill))
        {return SkillControl.SkillPath.Bad;}
        if (UglySkills.Contains(skill))
        {return SkillControl.SkillPath.Ugly;}

        return SkillControl.SkillPath.Unselected;
    }
    /// <summary>
    /// Each skill's Initialize hook runs before its level is reset to NotLearned.
    /// </summary>
    public void InitializeSkills()
    {
        for (int i = 0; i < BadSkills.Length; i++)
        {
            BadSkills[i].Initialize();
            BadSkills[i].Learned = false;
        }
        for (int i = 0; i < GoodSkills.Length; i++)
        {
            GoodSkills[i].Initialize();
            GoodSkills[i].Learned = false;
        }
        for (int i = 0; i < UglySkills.Length; i++)
        {
            UglySkills[i].Initialize();
            UglySkills[i].Learned = false;
        }
    }

}
