/*
 * Drives a 2D camera by moving a proxy transform, ProxyTarget, in response to game events. Event
 * handlers replace the weighted CameraTargets list and set Mode. Each fixed step,
 * PausableFixedUpdate averages the targets through GetTargetLocation and clamps the result to the
 * numeric boundaries through TargetPositionConstrained. It then snaps ProxyTarget, eases it part
 * of the way, or pans it from input in free mode. Coroutines poll until this object's own
 * transform lies within DistanceTolerance of the clamped target, then notify listeners and apply
 * RequestedMode; others loop shakes and run transitions and fades. Start must run before any
 * handler that uses the cached Camera, NumBounds, ForwardFocusScript or TransitionEffector.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;

public class ProCamera2DController : MyBehaviour
{
    public ProCamera2DTriggerBoundaries DummyBoundaries;
    private ProCamera2DForwardFocus ForwardFocusScript;
    private ProCamera2DTransitionsFX TransitionEffector;

    /// <summary>
    /// Seconds to wait after a small death before the exit transition starts.
    /// </summary>
    public float DeathTransitionDelay = 0.2f;
    /// <summary>
    /// Fraction of the remaining gap closed per second in the smooth modes; at 0.2 with a 0.02 s
    /// fixed step, each step covers 0.4% of the gap.
    /// </summary>
    public float MoveSpeed = 0.2f;
    /// <summary>
    /// World-unit radius within which this transform counts as having reached the target; both
    /// waiting coroutines use it.
    /// </summary>
    public float DistanceTolerance = 4f;

    /// <summary>
    /// Targets averaged by influence in GetTargetLocation; AddCameraTarget skips duplicates, but
    /// the focus and hit handlers add to the list directly.
    /// </summary>
    public List<CameraTarget> CameraTargets = new List<CameraTarget>();

    public Vector2 FreeCameraSpeed = Vector2.one;
    /// <summary>
    /// A per-second pan velocity kept from the last pan event, so free movement keeps drifting at
    /// that rate until a new event replaces it.
    /// </summary>
    private Vector2 PanDelta = Vector2.zero;

    private string ShakePresetName;
    /// <summary>
    /// Handle to the running shaker loop, kept so the wall-of-death end handler can stop it.
    /// </summary>
    private Coroutine Coroutine;
    /// <summary>
    /// Forward focus enabled state captured at wall-of-death start and restored at its end.
    /// </summary>
    private bool IsForwardFocusActive;
    [Tooltip("Time Camera holds on a hit Target.")]
    public float HitHoldTime = 0.8f;
    public Transform ProxyTarget;
    /// <summary>
    /// Last clamped destination; the reach coroutines compare this transform against it, and the
    /// respawn handler seeds it directly.
    /// </summary>
    public Vector2 TargetLocation;
    private CameraMode Mode;
    /// <summary>
    /// Mode applied once NotifyOnCameraReachingTarget sees the camera arrive; a later request
    /// overwrites it before an earlier wait finishes.
    /// </summary>
    public CameraMode RequestedMode;
    /// <summary>
    /// FocusTransition eases like FocusSmooth until the gap falls under 2 units, then switches
    /// itself to FocusFixed.
    /// </summary>
    public enum CameraMode
    { FreeMovement, FocusSmooth, FocusFixed, FocusTransition }

    private bool MoveSelected;
    /// <summary>
    /// While true, the proxy snaps to the target whatever the mode; SuspenseForTransition holds it
    /// for 0.1 s.
    /// </summary>
    private bool TransitionBlock;
    private Camera Camera;
    private ProCamera2DNumericBoundaries NumBounds;
    private Vector2 ConstrainedPosition;
    /// <summary>
    /// Number of NotifyOnCameraReachingTarget coroutines still waiting; each one increments it on
    /// start and decrements it on arrival.
    /// </summary>
    public int CameraNotifyAmount;
    /// <summary>
    /// Caches components from this GameObject and the transitions singleton; the handlers
    /// dereference these without checks.
    /// </summary>
    public override void Start()
    {
        base.Start();
        NumBounds = GetComponent<ProCamera2DNumericBoundaries>();
        ForwardFocusScript = GetComponent<ProCamera2DForwardFocus>();
        Camera = GetComponent<Camera>();
        TransitionEffector = ProCamera2DTransitionsFX.Instance;
    }

    public override void Update()
    {
        base.Update();
        // Broadcasts the camera every frame, separate from the pausable fixed-step movement.
        Notify<CameraMovesEvent>(new CameraMovesContext(this, this.Camera));
    }

    public override void PausableFixedUpdate()
    {
        base.PausableFixedUpdate();
        // A transition block takes precedence over every mode.
        if (TransitionBlock)
        {
            ProxyTarget.position = GetTargetLocation();
        }
        else if (Mode == CameraMode.FocusSmooth || Mode == CameraMode.FocusTransition)
        {
            // pos is the unclamped weighted target, so the proxy eases toward it while
            // TargetLocation holds the clamped version; e.g. with the proxy at (0,0), pos (10,0),
            // MoveSpeed 0.2 and a 0.02 s step, the proxy moves to (0.04,0).
            Vector2 pos = GetTargetLocation();
            Vector2 dist = pos - (Vector2)ProxyTarget.position;
            ProxyTarget.position = (Vector2)ProxyTarget.position + dist * MoveSpeed * Timeline.fixedDeltaTime;
            TargetLocation = TargetPositionConstrained(pos);

            // The 2-unit check uses the gap measured before this step's move.
            if (Mode == CameraMode.FocusTransition && dist.magnitude < 2f)
                Mode = CameraMode.FocusFixed;
        }
        else if (Mode == CameraMode.FocusFixed)
        {
            ProxyTarget.position = GetTargetLocation();
            TargetLocation = TargetPositionConstrained(ProxyTarget.position);
        }
        else if (Mode == CameraMode.FreeMovement)
        {
            // Free mode ignores CameraTargets and only applies the pan velocity.
            ProcessMouseMovement();
        }
    }

    #region EVENTS
    protected override void SubscribeForEvents()
    {
        // The base subscriptions are registered first.
        base.SubscribeForEvents();

        Subscribe<WallOfDeathStartsEvent>(OnWallOfDeathStart);
        Subscribe<WallOfDeathEndsEvent>(OnWallOfDeathEnd);
        Subscribe<PlayerDiesEvent>(OnPlayerDies);
        Subscribe<RespawnStartsEvent>(OnRespawnStarts);

        Subscribe<FixCameraBoundaries>(OnFixCamera);
        Subscribe<NotifyOnReachingTargetEvent>(OnNotificationRequest);
        Subscribe<CameraAddTargetEvent>(OnCameraTargetAdd);
        Subscribe<CameraRemoveTargetEvent>(OnCameraTargetRemove);
        Subscribe<ChangeCameraModeEvent>(OnModeChange);
        Subscribe<InputPanCameraEvent>(OnPanCamera);
        Subscribe<ActionChangedEvent>(OnActionChange);
        Subscribe<ActionCancelEvent>(OnActionCancel);
        Subscribe<ActionFinishedEvent>(OnActionFinished);
        Subscribe<PortalEnteredEvent>(OnPortalEntered);

        Subscribe<BattleEndsEvent>(OnBattleEnd);
        Subscribe<CameraFocusTargetEvent>(OnFocusTarget);
        Subscribe<CameraFocusTargetsEvent>(OnPluralCameraTargetsSet);
        Subscribe<BulletCameraCallbackEvent>(OnCameraCallbackSet);

        Subscribe<OnDefeatRetryEvent>(OnDefeatRetry);

        Subscribe<FadeOutRequestEvent>(OnFadeOutRequest);
        Subscribe<FadeInRequestEvent>(FadeInRequest);
    }

    /// <summary>
    /// Fades with FadeGUI set are left to other listeners; otherwise the coroutine sets Faded on
    /// the same context once the enter duration has elapsed.
    /// </summary>
    private void FadeInRequest(EventContextBase context)
    {
        FadingEventContext cont = context as FadingEventContext;
        if(!cont.FadeGUI)
            StartCoroutine(FadeIn(cont));
    }

    private void OnFadeOutRequest(EventContextBase context)
    {
        FadingEventContext cont = context as FadingEventContext;
        if (!cont.FadeGUI)
            StartCoroutine(FadeOut(cont));
    }

    private void OnDefeatRetry(EventContextBase context) { }

    /// <summary>
    /// Replaces every target with the given transforms, all at one influence. size holds the view
    /// half-extents: orthographicSize is half the height, so size 5 at aspect 1.6 gives (8,5).
    /// </summary>
    private void OnPluralCameraTargetsSet(EventContextBase context)
    {
        CameraTargetEventContext cont = context as CameraTargetEventContext;
        CameraTargets.Clear();
        Vector2 size = Vector2.zero;
        size.y = Camera.orthographicSize;
        size.x = size.y * Camera.aspect;
        for (int a = 0; a < cont.Targets.Length; a++)
        {
            CameraTarget newTarget = new CameraTarget(cont.Targets[a], cont.Influence);
            if(cont.BoundaryConstrained)
                newTarget.SetConstrained(size, NumBounds);
            CameraTargets.Add(newTarget);
        }
        Mode = cont.Mode;
    }

    /// <summary>
    /// A single shot takes precedence: it gets SetHitTarget, and only when no single shot is given
    /// does each shot in the set get SetHitTargetFromSet.
    /// </summary>
    private void OnCameraCallbackSet(EventContextBase context)
    {
        BulletCameraCallbackEventContext cont = context as BulletCameraCallbackEventContext;
        if (cont.ShotToSolve != null)
        {
            cont.ShotToSolve.CameraCallback = new Ammo.CameraSetupCallback(SetHitTarget);
        }else
        {
            if (cont.ShotSet != null)
            {
                for (int a = 0; a < cont.ShotSet.Length; a++)
                {
                    cont.ShotSet[a].CameraCallback = new Ammo.CameraSetupCallback(SetHitTargetFromSet);
                }
            }
        }
    }

    /// <summary>
    /// Same as the plural handler but for one transform; the view size is computed only when
    /// clamping is asked for.
    /// </summary>
    private void OnFocusTarget(EventContextBase context)
    {
        CameraTargetEventContext cont = context as CameraTargetEventContext;
        CameraTargets.Clear();
        CameraTarget newTarget = new CameraTarget(cont.CameraTarget, cont.Influence);
        if (cont.BoundaryConstrained)
        {
            Vector2 size = Vector2.zero;
            size.y = Camera.orthographicSize;
            size.x = size.y * Camera.aspect;
            newTarget.SetConstrained(size, NumBounds);
        }
        CameraTargets.Add(newTarget);
        Mode = cont.Mode;
    }

    private void OnBattleEnd(EventContextBase context)
    {
        Mode = CameraMode.FocusFixed;
        CameraTargets.Clear();
        // The list was just cleared, so the duplicate check in AddCameraTarget cannot reject the
        // player.
        AddCameraTarget(GameControl.Instance.Player.Actor.transform, 1f);
    }

    private void OnPortalEntered(EventContextBase context)
    {
        StartCoroutine(SuspenseForTransition());
    }

    private void OnActionFinished(EventContextBase context)
    {
        ActionFinisheEventContext cont = context as ActionFinisheEventContext;
        // The camera refocuses only if the actor still has action points; it then waits to arrive
        // before returning to free movement, and MoveSelected is cleared either way.
        if( cont.Act.CurrentAp > 0)
        {
            Mode = CameraMode.FocusFixed;
            CameraTargets.Clear();
            CameraTarget target = new CameraTarget(cont.Act.transform, 1f);
            CameraTargets.Add(target);
            RequestedMode = CameraMode.FreeMovement;
            StartCoroutine(NotifyOnCameraReachingTarget());
        }
        MoveSelected = false;
    }

    private void OnActionCancel(EventContextBase context)
    {
        MoveSelected = false;
        Mode = CameraMode.FreeMovement;
    }

    private void OnActionChange(EventContextBase context)
    {
        ActionChangedEventContext cont = context as ActionChangedEventContext;
        // Any real action refocuses on the current battle actor, then returns to free movement
        // after arrival.
        if (cont.NewAction != TurnBasedControlComponent.ActionType.None)
        {
            Mode = CameraMode.FocusFixed;
            CameraTargets.Clear();
            CameraTarget target = new CameraTarget(BattleArenaInputController.Instance.CurrentBattleArena.ActorManager.CurrentActor.transform, 1f);
            CameraTargets.Add(target);
            RequestedMode = CameraMode.FreeMovement;
            StartCoroutine(NotifyOnCameraReachingTarget());
        }
    }

    private void OnPanCamera(EventContextBase context)
    {
        InputDeltaVectorEventContext cont = context as InputDeltaVectorEventContext;
        // Stored as a velocity scaled per axis, not as a displacement; ProcessMouseMovement
        // multiplies it by the fixed step.
        PanDelta.x = cont.DeltaVector.x * FreeCameraSpeed.x;
        PanDelta.y = cont.DeltaVector.y * FreeCameraSpeed.y;
    }

    private void OnModeChange(EventContextBase context)
    {
        CameraModeEventContext cont = context as CameraModeEventContext;
        Mode = cont.Mode;
    }

    private void OnCameraTargetRemove(EventContextBase context)
    {
        CameraTargetEventContext cont = context as CameraTargetEventContext;
        RemoveCameraTarget(cont.CameraTarget);
        Mode = cont.Mode;
        // In FocusFixed this transform also jumps to the proxy's x and y, keeping its z, so there
        // is no catch-up travel.
        if (cont.Mode == CameraMode.FocusFixed)
        {
            ProxyTarget.position = GetTargetLocation();
            transform.position = new Vector3(ProxyTarget.position.x, ProxyTarget.position.y, transform.position.z);
        }
    }

    private void OnCameraTargetAdd(EventContextBase context)
    {
        CameraTargetEventContext cont = context as CameraTargetEventContext;
        AddCameraTarget(cont.CameraTarget, cont.Influence);
        Mode = cont.Mode;
        if (cont.Mode == CameraMode.FocusFixed)
        {
            ProxyTarget.position = GetTargetLocation();
            transform.position = new Vector3(ProxyTarget.position.x, ProxyTarget.position.y, transform.position.z);
        }
    }

    private void OnNotificationRequest(EventContextBase context)
    {
        CameraTargetEventContext cont = context as CameraTargetEventContext;
        // The mode to apply, and the response to invoke, once the camera is within
        // DistanceTolerance.
        RequestedMode = cont.Mode;
        Log("Camera recieved event and waits for reach.");
        StartCoroutine(NotifyOnCameraReachingTarget(cont.ResponseAction));
    }

    private void OnFixCamera(EventContextBase context)
    {
        // Resources.FindObjectsOfTypeAll also returns inactive objects, so every boundary trigger
        // and cinematic is detached from overriding the camera's position, and cinematics from
        // overriding its size.
        ProCamera2DTriggerBoundaries[] BoundTriggers = Resources.FindObjectsOfTypeAll<ProCamera2DTriggerBoundaries>();
        ProCamera2DCinematics[] CinematicTriggers = Resources.FindObjectsOfTypeAll<ProCamera2DCinematics>();
        for (int a = 0; a < BoundTriggers.Length; a++)
            ProCamera2D.Instance.RemovePositionOverrider(BoundTriggers[a]);
        for (int a = 0; a < CinematicTriggers.Length; a++)
        {
            ProCamera2D.Instance.RemovePositionOverrider(CinematicTriggers[a]);
            ProCamera2D.Instance.RemoveSizeOverrider(CinematicTriggers[a]);
        }
    }

    private void OnWallOfDeathStart(EventContextBase context)
    {
        WallOfDeathContext cont = context as WallOfDeathContext;
        // Captures the forward focus state before the shake loop starts, so the end handler can
        // restore it.
        IsForwardFocusActive = ForwardFocusScript.enabled;
        ShakePresetName = cont.ShakePresetName;
        Coroutine = StartCoroutine(ContinuesShaker());
        ProCamera2DShake.Instance.StopShaking();
    }

    private void OnWallOfDeathEnd(EventContextBase context)
    {
        StopCoroutine(Coroutine);
        ForwardFocusScript.enabled = IsForwardFocusActive;
    }

    private void OnPlayerDies(EventContextBase context)
    {
        PlayerDiesEventContext cont = context as PlayerDiesEventContext;
        // Only a small death schedules the delayed exit transition.
        if (cont.SmallDeath)
            StartCoroutine(TransitionAfterTime(DeathTransitionDelay));
    }

    private void OnRespawnStarts(EventContextBase context)
    {
        RespawnEventContext cont = context as RespawnEventContext;
        // Seeds the destination with the respawn point so CheckCameraDestination has a target
        // before the player is averaged in.
        TargetLocation = cont.CurrentlyActiveRespawnPoint.transform.position;
        CameraTargets.Clear();
        CameraTargets.Add(new CameraTarget(GameControl.Instance.Player.transform, 1f));
        Mode = CameraMode.FocusFixed;
        StartCoroutine(CheckCameraDestination());
    }
    #endregion

    /// <summary>
    /// Swaps the first entry tracking oldTarget for newTarget, or for a fixed point at oldTarget's
    /// position when the hit leaves nothing to follow. If no entry matches, nothing is removed but
    /// the new entry is still added.
    /// </summary>
    public void SetHitTargetFromSet(Transform oldTarget, Transform newTarget, Ammo.BulletAction action, Ammo shot)
    {
        for (int a = 0; a < CameraTargets.Count; a++)
        {
            if (CameraTargets[a].Target == oldTarget)
            {
                CameraTargets.RemoveAt(a);
                break;
            }
        }
        if (newTarget != null)
            CameraTargets.Add(new CameraTarget(newTarget, 1f));
        else
            CameraTargets.Add(new FakeCameraTarget(oldTarget.position, 1f));
        Bullet bullet = shot as Bullet;
        // Only the last remaining bullet of the set takes the after-destruction action; it clears
        // it on the query after handing it to the hold coroutine.
        if(bullet.ExistenceQuery.ObjectCount <= 1)
        {
            StartCoroutine(HoldCameraBeforeRelease(newTarget, bullet.ExistenceQuery.AfterDestruction, shot));
            bullet.ExistenceQuery.AfterDestruction = null;
        }
    }

    /// <summary>
    /// Same swap as SetHitTargetFromSet, but every call holds the camera and then runs the action
    /// it was given.
    /// </summary>
    public void SetHitTarget(Transform oldTarget, Transform newTarget, Ammo.BulletAction action, Ammo shot)
    {
        for (int a = 0; a < CameraTargets.Count; a++)
        {
            if(CameraTargets[a].Target == oldTarget)
            {
                CameraTargets.RemoveAt(a);
                break;
            }
        }
        if (newTarget != null)
            CameraTargets.Add(new CameraTarget(newTarget, 1f));
        else
            CameraTargets.Add(new FakeCameraTarget(oldTarget.position, 1f));

        StartCoroutine(HoldCameraBeforeRelease(newTarget, action, shot));
    }

    /// <summary>
    /// Moves the proxy by one step of pan velocity and clamps it per axis. When bounced*mov is
    /// under 0.2, the proxy lands at the clamped point plus the step. At a right edge of 10, a step
    /// of +1 gives target 11, clamp 10, product -1, so x stays at 11, one step past the edge. With
    /// no pan the product is 0, so the proxy snaps into range. If the proxy is outside and moving
    /// inward, the product is positive and the unclamped position is kept: at -20 with a left limit
    /// of -10 and a step of +1, the product is 9, so x becomes -19 and glides in.
    /// </summary>
    public void ProcessMouseMovement()
    {
        Vector2 mov = PanDelta * Timeline.fixedDeltaTime;
        Vector2 target = (Vector2)ProxyTarget.position + mov;
        ConstrainedPosition = TargetPositionConstrained(target);
        Vector2 bounced = ConstrainedPosition - target;

        if ((bounced.x * mov.x) < 0.2f)
            target.x = ConstrainedPosition.x + mov.x;
        if ((bounced.y * mov.y) < 0.2f)
            target.y = ConstrainedPosition.y + mov.y;
        ProxyTarget.position = target;
    }

    /// <summary>
    /// Clamps a camera centre so the view's half-extents stay inside the numeric boundaries, with
    /// the vertical limits lowered by the rig's OverallOffset.y. If the bounds are narrower than
    /// the view, the later left and bottom checks win.
    /// </summary>
    public Vector2 TargetPositionConstrained(Vector2 target)
    {
        Vector2 position = target;
        float Vert = Camera.orthographicSize;
        float Hor = Camera.aspect * Camera.orthographicSize;
        if (target.x > (NumBounds.TargetRightBoundary - Hor))
            position.x = NumBounds.TargetRightBoundary - Hor;
        if (target.x < (NumBounds.TargetLeftBoundary + Hor))
            position.x = NumBounds.TargetLeftBoundary + Hor;
        if (target.y > (NumBounds.TargetTopBoundary - Vert - ProCamera2D.Instance.OverallOffset.y))
            position.y = NumBounds.TargetTopBoundary - Vert - ProCamera2D.Instance.OverallOffset.y;
        if (target.y < (NumBounds.TargetBottomBoundary + Vert - ProCamera2D.Instance.OverallOffset.y))
            position.y = NumBounds.TargetBottomBoundary + Vert - ProCamera2D.Instance.OverallOffset.y;

        return position;
    }

    public void AddCameraTarget(Transform target, float influence)
    {
        // Returns early if the transform is already tracked, so each transform keeps its first
        // influence.
        for(int a = 0; a < CameraTargets.Count; a++)
            if(CameraTargets[a].Target == target)
                return;
        CameraTargets.Add(new CameraTarget(target, influence));
    }

    /// <summary>
    /// Removes only the first matching entry.
    /// </summary>
    public void RemoveCameraTarget(Transform target)
    {
        for (int a = 0; a < CameraTargets.Count; a++)
            if (CameraTargets[a].Target == target)
            {
                CameraTargets.RemoveAt(a);
                return;
            }
    }

    /// <summary>
    /// Returns the influence-weighted average of target positions, or the proxy's position when
    /// nothing is left. Targets (0,0) at weight 1 and (6,3) at weight 2 give (12,6)/3 = (4,2).
    /// </summary>
    public Vector2 GetTargetLocation()
    {
        bool important = true;
        if (CameraTargets.Count == 0)
            return ProxyTarget.position;
        bool found = false;
        float influence = 0f;
        Vector2 position = Vector2.zero;
        for (int a = 0; a < CameraTargets.Count; a++)
        {
            // Entries whose Target is null, including Transforms Unity has destroyed, are dropped,
            // and the index steps back so the next entry is not skipped.
            if(CameraTargets[a].Target == null)
            {
                CameraTargets.RemoveAt(a);
                a--;
                continue;
            }
            influence += CameraTargets[a].Influence;
            position += (CameraTargets[a].TargetPosition * CameraTargets[a].Influence);
            found |= important;
        }
        if (!found)
            return ProxyTarget.position;
        position /= influence;
        return position;
    }

    public Vector2 SubtractVertices(Vector3 v1, Vector3 v2)
    {
        return new Vector2((v1.x-v2.x), (v1.y-v2.y));
    }

    /// <summary>
    /// A followed Transform with a weight; once SetConstrained is called, TargetPosition is clamped
    /// to bounds captured at that moment, which do not follow later camera size or offset changes.
    /// </summary>
    [System.Serializable]
    public class CameraTarget
    {
        public Transform Target;
        protected Vector2 MaxPosition;
        protected Vector2 MinPosition;
        public float Influence;
        public bool Constrained = false;

        public CameraTarget(Transform target, float influence)
        {
            Target = target;
            Influence = influence;
        }

        public virtual Vector2 TargetPosition
        {
            get
            {
                Vector2 position = Target.position;
                if (Constrained)
                {
                    if (position.x > MaxPosition.x)
                        position.x = MaxPosition.x;
                    else
                     if (position.x < MinPosition.x)
                        position.x = MinPosition.x;
                    if (position.y > MaxPosition.y)
                        position.y = MaxPosition.y;
                    else
                        if (position.y < MinPosition.y)
                        position.y = MinPosition.y;
                }
                return position;
            }
        }

        /// <summary>
        /// The same limits as TargetPositionConstrained, computed once from the given half-extents.
        /// </summary>
        public void SetConstrained(Vector2 screenSize, ProCamera2DNumericBoundaries bounds)
        {
            Constrained = true;
            MaxPosition.x = (bounds.TargetRightBoundary - screenSize.x);
            MaxPosition.y = (bounds.TargetTopBoundary - screenSize.y - ProCamera2D.Instance.OverallOffset.y);
            MinPosition.x = (bounds.TargetLeftBoundary + screenSize.x);
            MinPosition.y = (bounds.TargetBottomBoundary + screenSize.y - ProCamera2D.Instance.OverallOffset.y);
        }
    }

    /// <summary>
    /// A target pinned to a world point instead of a Transform, used when a hit leaves nothing to
    /// follow.
    /// </summary>
    [System.Serializable]
    public class FakeCameraTarget : CameraTarget
    {
        public Vector2 Position;

        public FakeCameraTarget(Vector2 point, float influence) : base(null, influence)
        {
            Position = point;
        }

        public override Vector2 TargetPosition
        {
            get
            {
                Vector2 position = Position;
                if (Constrained)
                {
                    if (position.x > MaxPosition.x)
                        position.x = MaxPosition.x;
                    else
                     if (position.x < MinPosition.x)
                        position.x = MinPosition.x;
                    if (position.y > MaxPosition.y)
                        position.y = MaxPosition.y;
                    else
                        if (position.y < MinPosition.y)
                        position.y = MinPosition.y;
                }
                return position;
            }
        }
    }

    /// <summary>
    /// Holds on the hit for HitHoldTime on the Timeline clock, then runs the shot's follow-up
    /// action if one was given.
    /// </summary>
    private IEnumerator HoldCameraBeforeRelease(Transform target, Ammo.BulletAction action, Ammo shot)
    {
        yield return Timeline.WaitForSeconds(HitHoldTime);

        if (action != null)
            action(shot);
    }

    /// <summary>
    /// Finds the first preset with the stored name and replays it every Duration seconds until the
    /// wall-of-death end handler stops the coroutine; with no match it ends at once.
    /// </summary>
    private IEnumerator ContinuesShaker()
    {
        for (int a = 0; a < ProCamera2DShake.Instance.ShakePresets.Count; a++)
        {
            if (ProCamera2DShake.Instance.ShakePresets[a].Name == ShakePresetName)
            {
                // Uses the preset
                while (true)
                {
                    ProCamera2DShake.Instance.ShakeUsingPreset(a);
                    yield return new WaitForSeconds(ProCamera2DShake.Instance.ShakePresets[a].Duration);
                }
            }
        }
    }

    private IEnumerator TransitionAfterTime(float delay)
    {
        yield return new WaitForSeconds(delay);
        TransitionEffector.TransitionExit();
    }

    /// <summary>
    /// Waits one frame, then fixes the clamped destination once; target changes after that are not
    /// followed. It polls after every physics step, invokes the response, broadcasts arrival and
    /// applies RequestedMode as read at that moment.
    /// </summary>
    private IEnumerator NotifyOnCameraReachingTarget(System.Action response = null)
    {
        CameraNotifyAmount++;
        yield return null;
        TargetLocation = TargetPositionConstrained(GetTargetLocation());
        Vector2 vec = (Vector2)transform.position - TargetLocation;
        while (vec.magnitude > DistanceTolerance)
        {
            yield return new WaitForFixedUpdate();
            vec = (Vector2)transform.position - TargetLocation;
        }
        Log("Camera reached target.");
        if (response != null)
            response();
        Notify<CameraReachedTargetEvent>(new CameraResponseEventContext(this, response));
        Mode = RequestedMode;
        CameraNotifyAmount--;
    }

    private IEnumerator CheckCameraDestination()
    {
        // The first distance uses the unclamped respawn location, and later checks clamp it;
        // arrival triggers the ready event and the enter transition.
        float dist = ((Vector2)transform.position - TargetLocation).magnitude;
        while (dist > DistanceTolerance)
        {
            yield return new WaitForSeconds(0.02f);
            Vector2 loc = TargetPositionConstrained(TargetLocation);
            dist = ((Vector2)transform.position - loc).magnitude;
        }
        Notify<CameraReadyAfterRespawnEvent>(new CameraReadyAfterRespawnContext(this));
        TransitionEffector.TransitionEnter();
    }

    /// <summary>
    /// Re-enables forward focus when the time is up, whatever its state was before.
    /// </summary>
    public IEnumerator DisableForwardFocus(float time)
    {
        ForwardFocusScript.enabled = false;
        yield return new WaitForSeconds(time);
        ForwardFocusScript.enabled = true;
    }

    public IEnumerator SuspenseForTransition()
    {
        TransitionBlock = true;
        yield return Timeline.WaitForSeconds(.1f);
        TransitionBlock = false;
    }

    /// <summary>
    /// Marks the context Faded only after the exit transition's full duration.
    /// </summary>
    public IEnumerator FadeOut(FadingEventContext context)
    {
        TransitionEffector.TransitionExit();
        yield return new WaitForSeconds(TransitionEffector.DurationExit);
        context.Faded = true;
    }

    public IEnumerator FadeIn(FadingEventContext context)
    {
        TransitionEffector.TransitionEnter();
        yield return new WaitForSeconds(TransitionEffector.DurationEnter);
        context.Faded = true;
    }
}
