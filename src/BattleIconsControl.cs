/*
 * Spawns, tracks and animates marker icons above the waypoints the grid offers while the player's
 * move action is active. An icon shows a melee or kill option, a usable interactable, a blood or
 * health pickup, or a free cover spot. Move events call ShowIcons for the player actor. Cancel
 * events, and switches to any action other than Move, call HideIcons. Every icon goes into one
 * list, which MarkIcon recolours, PulseIcons scales until it is empty, and HideIcons destroys and
 * clears.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BattleIconsControl : MyBehaviour {

    [System.Serializable]
    public class WaySpriteIcon {
        public NavigationMesh2D.Waypoint Way;
        public bool HideUnmarked;
        public SpriteRenderer Renderer;
    }

    public BattleSystemHub BattleArena;
    public Transform IconParent;
    /// <summary>
    /// Created in Start, so the show, hide, mark and pulse methods need Start to have run first.
    /// </summary>
    List<WaySpriteIcon> SpawnedIcons;
    public override void Start() {
        base.Start();
        // The hub is always fetched from this same object, replacing any value set in the
        // inspector.
        BattleArena = GetComponent<BattleSystemHub>();
        SpawnedIcons = new List<WaySpriteIcon>();
    }

    protected override void SubscribeForEvents() {
        base.SubscribeForEvents();
        Subscribe<ActionChangedEvent>(OnActionChange, false);
        Subscribe<ActionMoveEvent>(OnActionMove, false);
        Subscribe<ActionCancelEvent>(OnActionCancel, false);
    }
    void OnActionMove(EventContextBase context) {
        var pA = BattleArena.ActorManager.PlayerActor;
        ShowIcons(pA);
    }
    void OnActionCancel(EventContextBase context) {
        HideIcons();
    }
    void OnActionChange(EventContextBase context) {
        var aCont = context as ActionChangedEventContext;
        // Switching to Move leaves the icons in place, since OnActionMove handles that case.
        if (aCont.NewAction != TurnBasedControlComponent.ActionType.Move)
            HideIcons();
    }

    /// <summary>
    /// Every icon keyed to the given waypoint turns red. The rest turn white, or transparent if
    /// they were spawned hidden. Marking the waypoint a player would step to therefore reveals a
    /// hidden melee icon drawn over the neighbouring enemy.
    /// </summary>
    public void MarkIcon(NavigationMesh2D.Waypoint way) {
        for (int i = 0; i < SpawnedIcons.Count; i++) {
            if (SpawnedIcons[i].Way == way) {
                SpawnedIcons[i].Renderer.color = new Color(1, 0, 0);
            }
            else {
                if (SpawnedIcons[i].HideUnmarked)
                {
                    SpawnedIcons[i].Renderer.color = Color.clear;
                }
                else
                {
                    SpawnedIcons[i].Renderer.color = new Color(1, 1, 1);
                }

            }
        }        
    }

	/// <summary>
	/// Melee takes priority for each available waypoint. Otherwise interactable and bleeding-body
	/// icons are spawned, and a cover icon is only considered when neither matched. Several usable
	/// interactables on one waypoint each get their own icon. Only the first matching body does,
	/// because of the break.
	/// </summary>
	public void ShowIcons(PlayerActor act) {
		for (int i = 0; i < BattleArena.GridController.AvailableWays.Count; i++) {
            // check if there are monsters to hit adjecent >
            var en = HasEnemyAdjecent(BattleArena.GridController.AvailableWays[i]);

            if(en != null && act.CanMelee) {
                // Drawn over the enemy but keyed to the available waypoint and spawned
                // transparent, so it only shows once MarkIcon selects that waypoint.
                var ikonka = SpawnIcon(en.CurrentWaypoint, BattleArena.GridController.AvailableWays[i], true);
                if (act.CanKillEnemyWithMelee(en)) {
                    ikonka.sprite = SpriteManager.Instance.BloodsuckSprite;
                } else {
					ikonka.sprite = SpriteManager.Instance.MeleeAttackIcon;
                }
            }
            else
            {
                // Set once an interactable or body icon was spawned here, which suppresses the
                // cover icon for this waypoint.
                bool pass = false;

                for (int j = 0; j < BattleArena.BattleInteractableObjects.Count; j++)
                {
                    if (!BattleArena.BattleInteractableObjects[j].CanUse(act))
                        continue;

                    if(BattleArena.BattleInteractableObjects[j].Way == BattleArena.GridController.AvailableWays[i])
                    {
                        pass = true;
                        var ikonka = SpawnIcon(BattleArena.GridController.AvailableWays[i]);
                        ikonka.sprite = BattleArena.BattleInteractableObjects[j].ArenaGridIcon;
                    }

                }

                for (int j = 0; j < BattleArena.BleedingBodies.Count; j++) {
                    // Bodies marked JackExclusive are skipped unless the actor belongs to a
                    // PlayerSystemHub.
                    if (BattleArena.BleedingBodies[j].JackExclusive && !(act.ParentSystemHub is PlayerSystemHub))
                        continue;

                    if(BattleArena.BleedingBodies[j].Waypoint == BattleArena.GridController.AvailableWays[i]) {
                        pass = true;
                        var ikonka = SpawnIcon(BattleArena.GridController.AvailableWays[i]);
                        // its blood/health marking time aftah all
                        if(BattleArena.BleedingBodies[j].BloodAmount > BattleArena.BleedingBodies[j].HealthAmount) {
                            var sprit = GetBloodSprite(BattleArena.BleedingBodies[j].BloodAmount);
                            if (sprit == null)
                                sprit = SpriteManager.Instance.GroundBloodPairs[0];
                            ikonka.sprite = sprit.Spr;
                        }
                        else
                        {
                            var sprit = GetHealthSprite(BattleArena.BleedingBodies[j].HealthAmount);
                            if (sprit == null)
                                sprit = SpriteManager.Instance.GroundHealthPairs[0];
                            ikonka.sprite = sprit.Spr;
                        }
                        break;
                    }
                }
                if (pass)
                    continue;

                // check for COVER
                var cover = IsCoverWaypoint(
                    BattleArena.GridController.AvailableWays[i]
                );
                if(cover > 0) {
                    // now we check what nature and type of cover this is
                    var spr = SpawnIcon(BattleArena.GridController.AvailableWays[i]);
                    // Odd codes mean full cover. Codes 1 and 2, which come from a cover's
                    // RightWaypoint, choose the Left sprites. For example, code 3 gives
                    // FullCoverRightSprite and code 2 gives HalfCoverLeftSprite.
                    var isFull = cover % 2 == 1;
                    var isLeft = cover <= 2;
                    
                    if (isLeft) {
                        if (isFull) {
                            spr.sprite = SpriteManager.Instance.FullCoverLeftSprite;
                        }
                        else {
                            spr.sprite = SpriteManager.Instance.HalfCoverLeftSprite;
                        }
                    } else {
                        if (isFull) {
                            spr.sprite = SpriteManager.Instance.FullCoverRightSprite;
                        } else {
                            spr.sprite = SpriteManager.Instance.HalfCoverRightSprite;
                        }
                    }
                    

                }
            }
        }
        // A new pulse coroutine starts on each call. It ends by itself once the icon list is
        // empty.
        StartCoroutine(PulseIcons());
    }
    /// <summary>
    /// Destroys each icon's object before clearing the list, so any running PulseIcons loop exits
    /// at its next check.
    /// </summary>
    public void HideIcons() {
        for (int i = 0; i < SpawnedIcons.Count; i++) {
            Destroy(SpawnedIcons[i].Renderer.gameObject);
        }
        SpawnedIcons.Clear();
    }

    // get based on the amount
    public SpriteManager.SpritePair GetBloodSprite(int amount) {
        for (int i = 0; i < SpriteManager.Instance.GroundBloodPairs.Count; i++) {
            if (SpriteManager.Instance.GroundBloodPairs[i].Amount == amount) {
                return SpriteManager.Instance.GroundBloodPairs[i];
            }                
        }
        return null;
    }
    public SpriteManager.SpritePair GetHealthSprite(int amount) {
        for (int i = 0; i < SpriteManager.Instance.GroundHealthPairs.Count; i++) {
            if (SpriteManager.Instance.GroundHealthPairs[i].Amount == amount) {
                return SpriteManager.Instance.GroundHealthPairs[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The icon is placed two units above the drawn waypoint, under IconParent. A substitute makes
    /// the list key differ from the drawn position. With hideUnmarked the icon starts fully
    /// transparent until MarkIcon reveals it.
    /// </summary>
    public SpriteRenderer SpawnIcon(NavigationMesh2D.Waypoint way, NavigationMesh2D.Waypoint substitute = null, bool hideUnmarked = false) {
        var ikonka = Instantiate<SpriteRenderer>(
            SpriteManager.Instance.IconPrefab, 
            way.Position + Vector2.up * 2, 
            Quaternion.identity,
			this.IconParent
        );
        WaySpriteIcon wSpr = new WaySpriteIcon() {
            Renderer = ikonka,
            Way = substitute != null ? substitute : way,
            HideUnmarked = hideUnmarked
        };
        if (hideUnmarked) {
            ikonka.color = Color.clear;
        }
        SpawnedIcons.Add(wSpr);
        return ikonka;
    }

    /// <summary>
    /// Links are walked in order, skipping aerial and disabled ones, so the first link with a live,
    /// targetable, non-player EnemyActor at its other end wins. Returns null when no link
    /// qualifies.
    /// </summary>
    public EnemyActor HasEnemyAdjecent(NavigationMesh2D.Waypoint w) {
        for (int i = 0; i < w.Links.Count; i++) {
            if (w.Links[i].Setting.Type == NavigationMesh2D.LinkType.Aerial ||
                !w.Links[i].Setting.Enabled)
                continue;
            for (int j = 0; j < BattleArena.ActorManager.Actors.Count; j++) {
                if (!BattleArena.ActorManager[j].Alive || 
                BattleArena.ActorManager[j].NotTargetable ||
                BattleArena.ActorManager[j].Affiliation == Actor.Factions.Player) {
                    continue;
                }
                if (!(BattleArena.ActorManager[j] is EnemyActor))
                    continue;
                if (BattleArena.ActorManager[j].CurrentWaypoint == w.Links[i].Other(w)) {
                    return BattleArena.ActorManager[j] as EnemyActor;
                }
            }
        }
        return null;
    }

    // returns 1/2 for full/half cover on the right waypoint, 3/4 on the left one, 0 for none
    public int IsCoverWaypoint(NavigationMesh2D.Waypoint w) {
        for (int i = 0; i < BattleArena.Covers.Count; i++) {
            if (!BattleArena.Covers[i].Alive || !BattleArena.Covers[i].Enabled)
                continue;
            if(BattleArena.Covers[i].RightWaypoint == w && BattleArena.Covers[i].RightInhabitant == null) {
                    return BattleArena.Covers[i].FullCover ? 1 : 2;
                }
            if (BattleArena.Covers[i].LeftWaypoint == w && BattleArena.Covers[i].LeftInhabitant == null) {
                    return BattleArena.Covers[i].FullCover ? 3 : 4;
                }
        }
        return 0;
    }

    /// <summary>
    /// Scale rises from 2 by a third of the fixed step until it passes 2.25, then falls at the full
    /// step until it drops below 2. With a step of 0.02 that is about 38 rising steps and 13
    /// falling ones. Icons spawned mid-pulse take the current scale on the next step.
    /// </summary>
    public IEnumerator PulseIcons() {
        bool rise = true;
        float scale = 2;
		while (SpawnedIcons.Count > 0) {
            yield return new WaitForFixedUpdate();
            if (rise) {
                scale += Timeline.fixedDeltaTime / 3;
                for (int i = 0; i < SpawnedIcons.Count; i++) {
                    SpawnedIcons[i].Renderer.transform.localScale = new Vector3(scale, scale, scale);
                }
                if (scale > 2.25f) {
                    rise = false;
                }
            }
            else {
                scale -= Timeline.fixedDeltaTime;
                for (int i = 0; i < SpawnedIcons.Count; i++) {
                    SpawnedIcons[i].Renderer.transform.localScale = new Vector3(scale, scale, scale);
                }
                if (scale < 2f) {
                    rise = true;
                }
            }
		}
	}
}
