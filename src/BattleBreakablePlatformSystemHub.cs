/*
 * Runs a platform that collapses once an object enters its trigger area, playing a Spine animation
 * for each stage and rewriting navigation links. The first entry sets Collapsed, loops the
 * pre-collapse animation and hands the platform to BattleSystemHub.SetCollapsingPlatform.
 * CollapsePlatform then plays the collapse animation once, disables the collider and switches each
 * listed link to its named fallen setting. A respawn undoes all of this by restoring the
 * stationary animation, the collider and each link's default setting.
 */
using Spine.Unity;
using System; 
using System.Collections.Generic; 
using UnityEngine;

public class BattleBreakablePlatformSystemHub : SystemHubBase 
{
    /// <summary>
    /// Names a navigation link by its two waypoint names, in that order, plus the setting it
    /// switches to on collapse; Equals compares a string only with SettingName.
    /// </summary>
    [Serializable]
    public class LinkSettingInfo : IEquatable<string>
    {
        public string FirstWay;
        public string SecondWay;
        public int LinkIndex;
        public int SettingIndex;
        public string SettingName;
        public bool Equals(string other)
        {
            return other == SettingName;
        }
    }

    public BattleSystemHub Battle;

    public SkeletonAnimation PlatformVisuals;
    public string StationaryAnimationName;
    public int StationaryIndex;
    public string BeforeCollapseAnimationName;
    public int BeforeIndex;
    public string CollapseAnimationName;
    public int CollapseIndex;

    public NavigationMesh2D NavMesh;
    public List<LinkSettingInfo> FallenSettingChange;
    public bool SettingListFold;
    public BoxCollider2D PlatformCollider;

    public bool Collapsed;

    public override void Start()
    {
        base.Start();

        Battle = ParentSystemHub as BattleSystemHub;
        Battle.RegisterBreakablePlatform(this);

        PlatformVisuals.state.SetAnimation(0, StationaryAnimationName, true);
    }

    #region Event subscribing
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnActorEnter, this);
        Subscribe<RespawnStartsEvent>(OnRespawn);
    }

    private void OnRespawn(EventContextBase context)
    {
        Collapsed = false;
        PlatformVisuals.AnimationState.SetAnimation(0, StationaryAnimationName, true);    
        PlatformCollider.enabled = true;
        ReworkPlatformLinks();
    }

    private void OnActorEnter(EventContextBase context)
    {
        // Later entries do nothing until a respawn clears the flag.
        if (Collapsed)
        {
            return;
        }

        SetCollapseState();
    }
    #endregion

    public void SetCollapseState()
    {
        Collapsed = true;
        PlatformVisuals.state.SetAnimation(0, BeforeCollapseAnimationName, true);
        Battle.SetCollapsingPlatform(this);
    }
    public void CollapsePlatform()
    {
        PlatformVisuals.state.SetAnimation(0, CollapseAnimationName, false);
        PlatformCollider.enabled = false;

        for (int i = 0; i < FallenSettingChange.Count; i++)
        {
            var link = GetLink(FallenSettingChange[i]);
            if (link != null)
            {
                for (int j = 0; j < link.LinkSettings.Count; j++)
                {
                    // There is no break, so when several settings share the name the last one
                    // wins; with settings Normal and Fallen, for example, CurrentSetting becomes
                    // 1.
                    if (link.LinkSettings[j].SettingName == FallenSettingChange[i].SettingName)
                    {
                        link.CurrentSetting = j;
                    }
                }
            }
            else
            {
                Debug.Log("Link not found.");
            }
        }
    }

    public void ReworkPlatformLinks()
    {
        for (int i = 0; i < FallenSettingChange.Count; i++)
        {
            var link = GetLink(FallenSettingChange[i]);
            if (link != null)
            {
                for (int j = 0; j < link.LinkSettings.Count; j++)
                {
                    // The first setting marked Default is chosen. A link with no default keeps its
                    // current setting, and a link that cannot be found is skipped without a log.
                    if (link.LinkSettings[j].Default)
                    {
                        link.CurrentSetting = j;
                        break;
                    }
                }
            }
        }
    }



    public NavigationMesh2D.WaypointLink GetLink(LinkSettingInfo info)
    {
        for (int i = 0; i < NavMesh.NavigationLinks.Count; i++)
        {
            // Both names must match in order, so a link stored with its waypoints the other way
            // round is not found and null is returned.
            if (NavMesh.NavigationLinks[i].FirstPoint.Name == info.FirstWay && NavMesh.NavigationLinks[i].SecondPoint.Name == info.SecondWay)
            {
                return NavMesh.NavigationLinks[i];
            }
        }
        return null;
    }
}
