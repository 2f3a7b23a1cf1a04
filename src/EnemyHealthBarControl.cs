/*
 * Shows an enemy's health as a row of pips plus up to four status icons, all faded in and out
 * together. Events drive it: health losses and status updates restart ShowHealthBar, which holds
 * the bar opaque for VisibilityTime and then fades it. Each lost pip runs its own DeclineHealth
 * fade, and each cleared status runs DisperseIcon, which ends in RemoveIcon.
 * SetHealthBarVisibility applies every alpha change and colours only pips below CurrentHealth, so
 * lost pips keep their faded look. The force-show toggle overrides every alpha with full opacity
 * until it is turned off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemyHealthBarControl : MyBehaviour {
    /// <summary>
    /// Holds a pip's original RGB, captured in Start, so fades can change alpha while keeping each
    /// pip's own hue.
    /// </summary>
    public class ColorPlaceHolder {
        public float R;
        public float G;
        public float B;
    }

    /// <summary>
    /// Position is the slot index used both for placement and for matching in RemoveIcon;
    /// RemoveIcon lowers it as lower slots empty, so a fade still running on this object sees the
    /// current slot.
    /// </summary>
    public class StatusIcon {
        public SpriteRenderer Renderer;
        public int Position;
    }

    public float VisibilityTime = 4f;
    public float FadeTime = 2f;
    public float HealthDeclineTime = 1f;
    public float HealthScale = 1f;
    public float StatusIconsScale = 1.2f;
    public SpriteRenderer HealthBarBase;
    public SpriteRenderer[] HealthPoints;
    List<ColorPlaceHolder> Colors;
    public Vector2 StatusIconOffset;
    

    private int CurrentHealth;
    private Coroutine ShowCoroutine;
    /// <summary>
    /// One entry per pip, indexed like HealthPoints; a health gain stops the entries below the new
    /// health so a restored pip is not faded out again.
    /// </summary>
    private Coroutine[] DeclineCoroutines;
    private bool ForceShown;
    /// <summary>
    /// Base alpha saved when force-show starts during a running show, put back when force-show
    /// ends.
    /// </summary>
    private float LastAlpha;
    private StatusIcon CoverStatusIcon;
    private StatusIcon StunStatusIcon;
    private StatusIcon PoisonStatusIcon;
    private StatusIcon BountyStatusIcon;
    /// <summary>
    /// Non-null while the matching icon is fading out; OnIconsUpdate uses these to avoid starting a
    /// second fade and to cancel the fade if the status comes back.
    /// </summary>
    private Coroutine CoverDisperseCoroutine;
    private Coroutine StunDisperseCoroutine;
    private Coroutine PoisonDisperseCoroutine;
    private Coroutine BountyDisperseCoroutine;

    public override void Start() {
        base.Start();

        Colors = new List<ColorPlaceHolder>();
        // Colors must be filled before the SetHealthBarVisibility call below, which reads it for
        // every pip up to CurrentHealth.
        DeclineCoroutines = new Coroutine[HealthPoints.Length];
        for(int i = 0; i < HealthPoints.Length; i++) {
            Color tmp = HealthPoints[i].color;
            Colors.Add(new ColorPlaceHolder() { R = tmp.r, G = tmp.g, B = tmp.b });
        }

        CurrentHealth = HealthPoints.Length;
        // The bar starts hidden; it appears once an event starts ShowHealthBar or force-show is
        // turned on.
        SetHealthBarVisibility(0f);
    }

    protected override void SubscribeForEvents() {
        base.SubscribeForEvents();

        Subscribe<HealthChangesEvent>(OnHealthChanges);
        Subscribe<RespawnStartsEvent>(OnRespawn);
        Subscribe<ShowHealthBarsEvent>(OnForceShow);
        Subscribe<UpdateStatusIconsEvent>(OnIconsUpdate);
    }

    /// <summary>
    /// Compares each status flag in the context with its icon: a cleared status with a visible icon
    /// starts its fade-out, a new status creates an icon in the next free slot, and a status that
    /// returns while its icon is fading cancels the fade. Any of these restarts the show timer.
    /// </summary>
    private void OnIconsUpdate(EventContextBase context) {
        QueryStatusEffectEventContext tmp = context as QueryStatusEffectEventContext;
        // Icons still fading out count here, so a new icon goes after them; e.g. with Cover in
        // slot 0 dispersing and Poison newly set, Poison takes slot 1.
        int currentIconCount = GetIconCount();

        bool shouldShow = false;

        // Statuses added in the same update take slots in the order Cover, Bounty, Poison, Stun,
        // because currentIconCount is raised after each one.
        if(CoverStatusIcon != null && tmp.Covered == false && CoverDisperseCoroutine == null) {
            CoverDisperseCoroutine = StartCoroutine(DisperseIcon(CoverStatusIcon));
            shouldShow = true;
        } else if(CoverStatusIcon == null && tmp.Covered == true) {
            CoverStatusIcon = new StatusIcon();
            CoverStatusIcon.Renderer = CreateStatusIcon(currentIconCount);
            CoverStatusIcon.Position = currentIconCount;
            CoverStatusIcon.Renderer.sprite = SpriteManager.Instance.CoverStatusSprite;
            currentIconCount += 1;
            shouldShow = true;
        } else if(CoverStatusIcon != null && tmp.Covered == true && CoverDisperseCoroutine != null) {
            // The fade had lowered colour and grown the scale, so both are restored; the show
            // started at the end of this method then sets the icon to the bar's alpha.
            CoverStatusIcon.Renderer.color = Color.white;
            CoverStatusIcon.Renderer.transform.localScale = Vector3.one * StatusIconsScale;
            StopCoroutine(CoverDisperseCoroutine);
            CoverDisperseCoroutine = null;
            shouldShow = true;
        }

        if(BountyStatusIcon != null && tmp.Bounty == false && BountyDisperseCoroutine == null) {
            BountyDisperseCoroutine = StartCoroutine(DisperseIcon(BountyStatusIcon));
            shouldShow = true;
        } else if(BountyStatusIcon == null && tmp.Bounty == true) {
            BountyStatusIcon = new StatusIcon();
            BountyStatusIcon.Renderer = CreateStatusIcon(currentIconCount);
            BountyStatusIcon.Position = currentIconCount;
            BountyStatusIcon.Renderer.sprite = SpriteManager.Instance.BountyStatusSprite;
            currentIconCount += 1;
            shouldShow = true;
        } else if(BountyStatusIcon != null && tmp.Bounty == true && BountyDisperseCoroutine != null) {
            BountyStatusIcon.Renderer.color = Color.white;
            BountyStatusIcon.Renderer.transform.localScale = Vector3.one * StatusIconsScale;
            StopCoroutine(BountyDisperseCoroutine);
            BountyDisperseCoroutine = null;
            shouldShow = true;
        }

        if(PoisonStatusIcon != null && tmp.Poisoned == false && PoisonDisperseCoroutine == null) {
            PoisonDisperseCoroutine = StartCoroutine(DisperseIcon(PoisonStatusIcon));
            shouldShow = true;
        } else if(PoisonStatusIcon == null && tmp.Poisoned == true) {
            PoisonStatusIcon = new StatusIcon();
            PoisonStatusIcon.Renderer = CreateStatusIcon(currentIconCount);
            PoisonStatusIcon.Position = currentIconCount;
            PoisonStatusIcon.Renderer.sprite = SpriteManager.Instance.PoisonStatusSprite;
            currentIconCount += 1;
            shouldShow = true;
        } else if(PoisonStatusIcon != null && tmp.Poisoned == true && PoisonDisperseCoroutine != null) {
            PoisonStatusIcon.Renderer.color = Color.white;
            PoisonStatusIcon.Renderer.transform.localScale = Vector3.one * StatusIconsScale;
            StopCoroutine(PoisonDisperseCoroutine);
            PoisonDisperseCoroutine = null;
            shouldShow = true;
        }

        if(StunStatusIcon != null && tmp.Stunned == false && StunDisperseCoroutine == null) {
            StunDisperseCoroutine = StartCoroutine(DisperseIcon(StunStatusIcon));
            shouldShow = true;
        } else if(StunStatusIcon == null && tmp.Stunned == true) {
            StunStatusIcon = new StatusIcon();
            StunStatusIcon.Renderer = CreateStatusIcon(currentIconCount);
            StunStatusIcon.Position = currentIconCount;
            StunStatusIcon.Renderer.sprite = SpriteManager.Instance.StunStatusSprite;
            currentIconCount += 1;
            shouldShow = true;
        } else if(StunStatusIcon != null && tmp.Stunned == true && StunDisperseCoroutine != null) {
            StunStatusIcon.Renderer.color = Color.white;
            StunStatusIcon.Renderer.transform.localScale = Vector3.one * StatusIconsScale;
            StopCoroutine(StunDisperseCoroutine);
            StunDisperseCoroutine = null;
            shouldShow = true;
        }

        if(shouldShow == true) {
            // Stopping the old one first keeps a single show running, so the visibility timer
            // restarts from full opacity.
            if(ShowCoroutine != null) {
                StopCoroutine(ShowCoroutine);
            }
            ShowCoroutine = StartCoroutine(ShowHealthBar());
        }
    }

    /// <summary>
    /// While force-show is on, SetHealthBarVisibility ignores its alpha, so a running ShowHealthBar
    /// cannot fade the bar: its loop keeps seeing an opaque base until force-show ends.
    /// </summary>
    private void OnForceShow(EventContextBase context) {
        ToggleEventContext tmp = context as ToggleEventContext;
        if(tmp.Toggle == true) {
            ForceShown = true;
            if(ShowCoroutine != null) {
                // Read before forcing opacity so the running show's fade level can be put back
                // later.
                LastAlpha = HealthBarBase.color.a;
            }
            SetHealthBarVisibility(1f);
        } else {
            ForceShown = false;
            // With no show running the bar goes back to hidden; otherwise the saved alpha returns
            // and ShowHealthBar continues its fade from there.
            if(ShowCoroutine == null) {
                SetHealthBarVisibility(0f);
            } else {
                SetHealthBarVisibility(LastAlpha);
            }
        }
    }

    private void OnRespawn(EventContextBase context) {
        // Stops the show, the pip fades and the icon fades alike; ShowCoroutine is cleared here,
        // while the disperse fields are cleared by RemoveIcon below.
        StopAllCoroutines();
        ShowCoroutine = null;

        for(int i = 0; i < HealthPoints.Length; i++) {
            // Pips are reset to opaque white, then the final SetHealthBarVisibility call sets
            // every pip back to its stored colour at zero alpha.
            HealthPoints[i].transform.localScale = new Vector3(HealthScale, HealthScale, HealthScale);
            HealthPoints[i].color = new Color(1f, 1f, 1f, 1f);
        }
        CurrentHealth = HealthPoints.Length;

        // Each RemoveIcon call destroys the icon in that slot and shifts the rest down, so
        // removing all four in turn leaves no icons.
        if(PoisonStatusIcon != null) {
            RemoveIcon(PoisonStatusIcon);
        }
        if(StunStatusIcon != null) {
            RemoveIcon(StunStatusIcon);
        }
        if(CoverStatusIcon != null) {
            RemoveIcon(CoverStatusIcon);
        }
        if(BountyStatusIcon != null) {
            RemoveIcon(BountyStatusIcon);
        }
        SetHealthBarVisibility(0f);
    }

    /// <summary>
    /// A loss shows the bar and fades the lost pips; in both cases the new health from the context
    /// becomes CurrentHealth, which limits the pips SetHealthBarVisibility colours.
    /// </summary>
    private void OnHealthChanges(EventContextBase context) {
        HealthChangesContext tmp = context as HealthChangesContext;
        if(tmp.HealthChange < 0) {
            // On an inactive object no coroutine is started, so no show or fade happens, but
            // CurrentHealth below is still updated.
            if(gameObject.activeInHierarchy == true) {
                if(ShowCoroutine != null) {
                    StopCoroutine(ShowCoroutine);
                }
                // The show starts before CurrentHealth is updated, so its first
                // SetHealthBarVisibility(1f) still colours the lost pips opaque, giving
                // DeclineHealth a visible pip to fade.
                ShowCoroutine = StartCoroutine(ShowHealthBar());

                // The lost pips are those from the new health upward: e.g. health 5 to 3 gives
                // HealthChange -2 and CurrentHealth 3, so pips 3 and 4 fade. The new health plus
                // the loss must stay within the pip count.
                int decliningNum = Math.Abs(tmp.HealthChange);
                for(int i = 0; i < decliningNum; i++) {
                    DeclineCoroutines[tmp.CurrentHealth + i] = StartCoroutine(DeclineHealth(tmp.CurrentHealth + i));
                }
            }
        } else {
            // Gains stop any running pip fade and reset pip scale; their colour is set on the next
            // visibility change.
            for(int i = 0; i < tmp.CurrentHealth; i++) {
                if(DeclineCoroutines[i] != null) {
                    StopCoroutine(DeclineCoroutines[i]);
                    DeclineCoroutines[i] = null;
                }
                HealthPoints[i].transform.localScale = Vector3.one * HealthScale;
            }
        }
        CurrentHealth = tmp.CurrentHealth;
    }

    /// <summary>
    /// Places the icon at its slot, e.g. slot 2 sits 0.58 units left of StatusIconOffset, and
    /// copies the base colour so the icon matches the bar's current alpha.
    /// </summary>
    public SpriteRenderer CreateStatusIcon(int position) {
        SpriteRenderer newIcon = Instantiate<SpriteRenderer>(SpriteManager.Instance.IconPrefab, Vector2.zero, Quaternion.identity, transform);
        newIcon.transform.localScale = new Vector3(StatusIconsScale, StatusIconsScale, StatusIconsScale);
        newIcon.transform.localPosition = StatusIconOffset - new Vector2(0.29f * position, 0f);
        newIcon.sortingOrder = 510;
        newIcon.color = HealthBarBase.color;
        return newIcon;
    }

    /// <summary>
    /// Only pips below CurrentHealth are coloured; higher pips keep whatever their decline fade
    /// left.
    /// </summary>
    public void SetHealthBarVisibility(float alpha) {
        // Force-show ignores alpha and makes everything opaque: icons white and pips their stored
        // colours.
        if(ForceShown == true) {
            HealthBarBase.color = Color.white;
            for(int i = 0; i < CurrentHealth; i++) {
                ColorPlaceHolder tmp = Colors[i];
                Color newCol = new Color(tmp.R, tmp.G, tmp.B, 1f);
                HealthPoints[i].color = newCol;
            }
            if(CoverStatusIcon != null) {
                CoverStatusIcon.Renderer.color = Color.white;
            }
            if(BountyStatusIcon != null) {
                BountyStatusIcon.Renderer.color = Color.white;
            }
            if(PoisonStatusIcon != null) {
                PoisonStatusIcon.Renderer.color = Color.white;
            }
            if(StunStatusIcon != null) {
                StunStatusIcon.Renderer.color = Color.white;
            }
            return;
        }

        Color col = new Color(1f, 1f, 1f, alpha);
        HealthBarBase.color = col;
        if(CoverStatusIcon != null) {
            CoverStatusIcon.Renderer.color = col;
        }
        if(BountyStatusIcon != null) {
            BountyStatusIcon.Renderer.color = col;
        }
        if(PoisonStatusIcon != null) {
            PoisonStatusIcon.Renderer.color = col;
        }
        if(StunStatusIcon != null) {
            StunStatusIcon.Renderer.color = col;
        }

        for(int i = 0; i < CurrentHealth; i++) {
            ColorPlaceHolder tmp = Colors[i];
            col = new Color(tmp.R, tmp.G, tmp.B, alpha);
            HealthPoints[i].color = col;
        }
    }

    /// <summary>
    /// Destroys the icon sharing the given slot and moves icons in higher slots one step right,
    /// lowering their Position values by one.
    /// </summary>
    public void RemoveIcon(StatusIcon icon) {
        // Matching is by slot, so the caller's object only supplies a Position; clearing the
        // disperse field with the icon lets OnIconsUpdate create a fresh icon for that status
        // later.
        if(CoverStatusIcon != null) {
            if(icon.Position == CoverStatusIcon.Position) {
                Destroy(CoverStatusIcon.Renderer.gameObject);
                CoverStatusIcon = null;
                CoverDisperseCoroutine = null;
            } else if(CoverStatusIcon.Position > icon.Position) {
                CoverStatusIcon.Renderer.transform.localPosition += new Vector3(0.29f, 0f);
                CoverStatusIcon.Position -= 1;
            }
        }
        if(StunStatusIcon != null) {
            if(icon.Position == StunStatusIcon.Position) {
                Destroy(StunStatusIcon.Renderer.gameObject);
                StunStatusIcon = null;
                StunDisperseCoroutine = null;
            } else if(StunStatusIcon.Position > icon.Position) {
                StunStatusIcon.Renderer.transform.localPosition += new Vector3(0.29f, 0f);
                StunStatusIcon.Position -= 1;
            }
        }
        if(PoisonStatusIcon != null) {
            if(icon.Position == PoisonStatusIcon.Position) {
                Destroy(PoisonStatusIcon.Renderer.gameObject);
                PoisonStatusIcon = null;
                PoisonDisperseCoroutine = null;
            } else if(PoisonStatusIcon.Position > icon.Position) {
                PoisonStatusIcon.Renderer.transform.localPosition += new Vector3(0.29f, 0f);
                PoisonStatusIcon.Position -= 1;
            }
        }
        if(BountyStatusIcon != null) {
            if(icon.Position == BountyStatusIcon.Position) {
                Destroy(BountyStatusIcon.Renderer.gameObject);
                BountyStatusIcon = null;
                BountyDisperseCoroutine = null;
            } else if(BountyStatusIcon.Position > icon.Position) {
                BountyStatusIcon.Renderer.transform.localPosition += new Vector3(0.29f, 0f);
                BountyStatusIcon.Position -= 1;
            }
        }
    }

    /// <summary>
    /// Counts live icons, fading ones included; OnIconsUpdate uses the count as the next free slot,
    /// which holds while RemoveIcon keeps the slots packed from 0.
    /// </summary>
    public int GetIconCount() {
        int count = 0;
        if(CoverStatusIcon != null) {
            count += 1;
        }
        if(BountyStatusIcon != null) {
            count += 1;
        }
        if(PoisonStatusIcon != null) {
            count += 1;
        }
        if(StunStatusIcon != null) {
            count += 1;
        }
        return count;
    }

    /// <summary>
    /// Fades one pip from full alpha while growing it, over HealthDeclineTime. With
    /// HealthDeclineTime 1 the loop ends once time passes 0.95, when scale is about 3.85; the pip
    /// is then left fully transparent.
    /// </summary>
    public IEnumerator DeclineHealth(int position) {
        float delta = 1f / HealthDeclineTime;
        float time = 0f;

        ColorPlaceHolder col = Colors[position];

        // The loop tests the pip's alpha before changing it, so a pip already at or below 0.05
        // goes straight to transparent.
        while(HealthPoints[position].color.a > 0.05f) {
            HealthPoints[position].color = new Color(col.R, col.G, col.B, 1f - (time * delta));
            float scale = 1f + time * 3f;
            HealthPoints[position].transform.localScale = new Vector3(scale, scale);
            // Steps on fixed updates, advancing time by Timeline.fixedDeltaTime each step.
            yield return new WaitForFixedUpdate();
            time += Timeline.fixedDeltaTime;
        }
        HealthPoints[position].color = new Color(1f, 1f, 1f, 0f);
    }

    /// <summary>
    /// Same fade and growth as DeclineHealth, applied to a status icon, after which the icon is
    /// removed from its slot.
    /// </summary>
    public IEnumerator DisperseIcon(StatusIcon icon) {
        float delta = 1f / HealthDeclineTime;
        float time = 0f;

        while(icon.Renderer.color.a > 0.05f) {
            icon.Renderer.color = new Color(1f, 1f, 1f, 1f - (time * delta));
            float scale = 1f + time * 3f;
            icon.Renderer.transform.localScale = new Vector3(scale, scale, 1f);
            yield return new WaitForFixedUpdate();
            time += Timeline.fixedDeltaTime;

            // If the renderer was destroyed during the wait, the destroyed Unity object compares
            // equal to null and the loop stops.
            if(icon.Renderer == null) {
                break;
            }
        }
        if(icon.Renderer != null) {
            icon.Renderer.color = new Color(1f, 1f, 1f, 0f);
        }
        // Uses the icon's current Position, which earlier removals may have lowered, so the right
        // slot is cleared and the icons after it shift in.
        RemoveIcon(icon);
    }

    /// <summary>
    /// Sets full opacity, waits VisibilityTime, then lowers the base alpha each fixed step by delta
    /// times the step length; e.g. FadeTime 2 and a 0.02 step take 0.01 per step, about 95 steps to
    /// reach 0.05.
    /// </summary>
    public IEnumerator ShowHealthBar() {
        SetHealthBarVisibility(1f);

        yield return Timeline.WaitForSeconds(VisibilityTime);

        float delta = 1f / FadeTime;
        while(HealthBarBase.color.a > 0.05f) {
            SetHealthBarVisibility(HealthBarBase.color.a - delta * Timeline.fixedDeltaTime);
            yield return new WaitForFixedUpdate();
        }

        // Cleared before the final hide so OnForceShow treats the bar as no longer showing.
        ShowCoroutine = null;
        SetHealthBarVisibility(0f);
    }
}
