/*
 * Waits for an explosion event from its children to start a Wall of Death sequence, and for a
 * later area event to end it. Starting passes the explosion up once, points the camera at a focus
 * target and announces the start to parents and children. It also begins forwarding camera and
 * kill events and starts the looping movement sound. Ending restores the camera targets, stops
 * passing kill events up and forwarding death and respawn events down, announces the end both
 * ways, and swaps the movement sound for the stopping sound.
 */
using UnityEngine;
using Chronos;
using Com.LuisPedroFonseca.ProCamera2D;

/// <summary>
/// Currently unused - WoD events are forwarded to the SystemRoot
/// </summary>
[System.Obsolete]
public class WallOfDeathSystemHub : SystemHub
{
    public bool FollowPlayerY;
    public float FixedYValue;

    [Header("Sounds")]
    [Tooltip("Sound played when the Wall of Death hazard starts")]
    public AudioSystem.SoundBundle StartSoundBundle;
    public AudioSource ActivationSoundSource;

    [Tooltip("Sound played during the movement (looped)")]
    public AudioSystem.SoundBundle MovementSoundBundle;
    public AudioSource MovementSoundSource;

    [Tooltip("Sound played when the Wall of Death hazard ends")]
    public AudioSystem.SoundBundle EndSoundBundle;
    public AudioSource StoppingSoundSource;

    public string ShakePresetName;

    public Transform CameraFocusTarget;

    public float CameraMovementSpeed = 0.05f;
    [Tooltip("1 = camera moves to the right, -1 = camera moves to the left")]
    public int CameraMovementDirection = 1;

    public bool UseFixedY= true;

    /// <summary>
    /// Subscribe here for events
    /// </summary>
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        // Forward events to children
        ForwardEventToChildren<PlayerDiesEvent>();
        ForwardEventToChildren<CameraReadyAfterRespawnEvent>();
        ForwardEventToChildren<RespawnStartsEvent>();
        ForwardEventToChildren<DamageIsDealtToAreaEvent>();
        SubscribeAsChild<ExplosiveObjectExplodesEvent>(OnWallOfDeathStarts, this);
    }

    /// <summary>
    /// Wall of Death has started moving
    /// </summary>
    private void OnWallOfDeathStarts(EventContextBase context)
    {
        Log("WoD starts");

        var newC = new WallOfDeathContext(this, CameraMovementSpeed, CameraMovementDirection, FollowPlayerY, UseFixedY, FixedYValue, ShakePresetName);

        // Removing the child subscription first makes only the first explosion start the sequence;
        // the original context is then passed up unchanged.
        UnsubscribeAsChild<ExplosiveObjectExplodesEvent>(OnWallOfDeathStarts, this);
        Notify<ExplosiveObjectExplodesEvent>(context);
        SetCameraProperties(true);

        Notify<WallOfDeathStartsEvent>(newC);
        // Notify reaches parents and NotifyChildren reaches children, so both calls are needed for
        // the start to be heard on both sides.
        NotifyChildren<WallOfDeathStartsEvent>(newC);

        ForwardEventToChildren<CameraMovesEvent>();
        ForwardEvent<ObjectTouchesKillerEvent>(this);

        // Any area enter or exit from a child ends the sequence, but only after it has started.
        SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnWallOfDeathEnds, this);

        ActivationSoundSource.Play();

        // Play Movement Sounds
        MovementSoundSource.loop = true;
        // Looping is set before Play so the movement sound runs until OnWallOfDeathEnds stops it.
        MovementSoundSource.Play();
    }

    private void OnWallOfDeathEnds(EventContextBase context)
    {
        Log("WoD ends");
        var c = new EventContextBase(this);

        SetCameraProperties(false);

        UnsubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnWallOfDeathEnds, this);
        StopForwardingEvent<ObjectTouchesKillerEvent>(this);
        StopForwardingEventToChildren<PlayerDiesEvent>();
        StopForwardingEventToChildren<RespawnStartsEvent>();

        Notify<WallOfDeathEndsEvent>(c);
        NotifyChildren<WallOfDeathEndsEvent>(c);

        // Stop Movement Sounds and play the stopping sound
        MovementSoundSource.Stop();
        StoppingSoundSource.Play();
    }

    private void OnCinematicEnd(EventContextBase context)
    {
        Debug.Log("Finished.");
    }

    public void SetCameraProperties(bool on)
    {
        if (on)
        {
            Notify<CameraAddTargetEvent>(new CameraTargetEventContext(this, CameraFocusTarget, ProCamera2DController.CameraMode.FocusFixed, 1));
        }
        else
        {
            // Each camera target's influence is reset to 1, and any entry holding the focus target
            // is removed; i is stepped back after RemoveAt so the element that shifts into slot i
            // is not skipped.
            for (int i = 0; i < ProCamera2D.Instance.CameraTargets.Count; i++)
            {
                ProCamera2D.Instance.CameraTargets[i].TargetInfluence = 1;

                if (ProCamera2D.Instance.CameraTargets[i].TargetTransform == CameraFocusTarget)
                {
                    ProCamera2D.Instance.CameraTargets.RemoveAt(i);
                    i--;
                }
            }
        }
    }
}
