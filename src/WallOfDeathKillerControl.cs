/*
 * Shows a looping Spine explosion pinned to a screen edge during the wall-of-death sequence. Start
 * hides the renderer; the start event records the direction, shows and plays the animation, then
 * swaps subscriptions to camera-move and end events. Each camera move repositions the object; the
 * end event hides it and stops following.
 */
using UnityEngine;
using Spine.Unity;

public class WallOfDeathKillerControl : MyBehaviour {

    [Tooltip("Object that holds Spine's Skeleton Animation script for Explosion")]
    public SkeletonAnimation WallOfDeathAnimation;
    /// <summary>
    /// Taken from the start context; -1 selects the right screen edge, any other value the left.
    /// </summary>
    private int MovementDirection;

    [Tooltip("Submesh renderer for animation of explosion")]
    private MeshRenderer WallOfDeathAnimationMeshRenderer;

    [SpineAnimation("", "WallOfDeathAnimation", true)]
    public string WallOfDeathAnimationName = "animation";

    public override void Start()
    {
        base.Start();

        // Start must run before the start event, since the handlers use this renderer.
        WallOfDeathAnimationMeshRenderer = WallOfDeathAnimation.GetComponent<MeshRenderer>();
        WallOfDeathAnimationMeshRenderer.enabled = false;
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        Subscribe<WallOfDeathStartsEvent>(OnWallOfDeathStarts);
    }

    private void OnWallOfDeathStarts(EventContextBase context)
    {
        var con = context as WallOfDeathContext;

        MovementDirection = con.CameraMovementDirection;

        WallOfDeathAnimationMeshRenderer.enabled = true;
        WallOfDeathAnimation.state.SetAnimation(0, WallOfDeathAnimationName, true);

        Unsubscribe<WallOfDeathStartsEvent>(OnWallOfDeathStarts);
        Subscribe<WallOfDeathEndsEvent>(OnWallOfDeathEnds);
        Subscribe<CameraMovesEvent>(OnCameraMoves);
    }

    private void OnCameraMoves(EventContextBase context)
    {
        var con = context as CameraMovesContext;

        float sidePos = 0;
        
        if (MovementDirection == -1)
            sidePos = con.Camera.pixelWidth;

        // z = 40 is the distance in world units in front of the camera.
        transform.position = con.Camera.ScreenToWorldPoint(new Vector3(sidePos, Camera.main.pixelHeight / 2, 40f));
    }

    private void OnWallOfDeathEnds(EventContextBase context)
    {
        WallOfDeathAnimationMeshRenderer.enabled = false;
        Unsubscribe<CameraMovesEvent>(OnCameraMoves);
    }
}
