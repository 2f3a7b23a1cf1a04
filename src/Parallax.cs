using System.Collections.Generic;
using UnityEngine;


// For each plane of parallaxing, one should create a gameobject (which is expected to have a mesh-less transform), which acts as so-called Plane object
// Inside that object, all visible objects which are to have a certain parallax scroll factor (ALL of them should be on same Z depth) should be placed
// However, the placement of the objects depends on whether you want the Parallax object to move all of its children, or move children individually
// So far the code expects that once the ParallaxObject, say BackgroundMountains, has children C1, C2, C3, either:
// - C1, C2, C3 are all children of ParallaxObject and don't move; and once the ParallaxObject moves due to Parallax scripts, the whole parallax object, which contains its 3 children is moved
// - if any of those children C are later modified & moved manually, their respawn position would change for parallax to respawn them as well
// cases of when the camera moves/shakes etc should be appropriately covered
// - C1, C2, C3 are children of ParallaxObject and they do have certain respawn points; these points are cached (along with other values) 
//      and then individually moved by small increments on each camera move. If children are moved individually after that, the cached values should be updated appropriately, either:
//      - by setting them at runtime via notification if camera moves/.
// As a good practice, name objects appropriately, and link to these objects in order as ParallaxPlanes in this script.

public class Parallax : MyBehaviour 
{
    /// <summary>
    /// Per-layer settings; the hidden lists are filled in Start from the plane object's direct
    /// children.
    /// </summary>
    [System.Serializable]
    public class ParallaxPlane
    {
        [TooltipAttribute("Name of the plane - just for orientation purposes")]
        public string PlaneName;
        
        [TooltipAttribute("Whether this individual plane has enabled parallaxing")]
        public bool ParallaxingEnabled;
        
        [TooltipAttribute("Whether only currently visible children shall be moved or the whole plane")]
        public bool MoveOnlyVisibleChildren;

        [TooltipAttribute("Parallax parent object, containing all objects on that plane as children")]
        public Transform ParallaxPlaneObject;

        [TooltipAttribute("The proportions of the camera's movement to move the plane by, in X direction")]
        public float XVelocityScale;

        [TooltipAttribute("The proportions of the camera's movement to move the plane by, in Y direction")]
        public float YVelocityScale;

        [TooltipAttribute("How smooth the parallax effect should be")]
        public float Smoothing;

        [HideInInspector]
        public List<Renderer> ChildrenRenderers;

        /// <summary>
        /// Holds each child's world position as it was at the last respawn point, for restoring
        /// after death.
        /// </summary>
        [HideInInspector]
        public Dictionary<Transform, Vector3> ChildrenTransformsAndRespawnPositions;

        [HideInInspector]
        public List<ParallaxItem> ParallaxItems;
    }
    
    [Space]

    [TooltipAttribute("Whether to use pivot point or camera change to determine parallaxing.")]
    public bool UsePivotPoint;
    
    public ParallaxPlane[] ParallaxPlanes;

    [TooltipAttribute("Shorter reference to the main camera's transform.")]
    private Transform CameraTransform;
    
    [TooltipAttribute("The postion of the camera in the previous frame.")]
    private Vector3 PreviousCamPos;
   
    [TooltipAttribute("Whether the whole parallaxing is on or off")]
    public bool ParallaxingEnabled = true;

    [HideInInspector]
    public bool DrawGizmo;
    
    [HideInInspector]
    public Vector3 GizmoPosition;

    public override void Awake()
    {
        base.Awake();
    }

	// Use this for initialization
	public override void Start () 
    {
		base.Start();
        // Camera.main must exist when Start runs, or this throws.
        CameraTransform = Camera.main.transform;
        
        PrecacheChildrenRenderersAndTransforms();
    
        // The baseline is set after caching, so the first camera move is measured from the start
        // position.
        PreviousCamPos = CameraTransform.position;
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        this.Subscribe<PlayerEntersRespawnPointEvent>(OnPlayerEntersRespawnPoint, false);
        // After a respawn the baseline is reset before parallax turns on again, so the camera jump
        // to the respawn point does not shift the layers.
        this.Subscribe<CameraReadyAfterRespawnEvent>(CameraReadyAfterRespawnEvent, false);        
        this.Subscribe<PlayerDiesEvent>(OnPlayerDies, false);
        this.Subscribe<CameraMovesEvent>(OnCameraMoves, false);
    }

    private void OnCameraMoves(EventContextBase context)
    {
        if (UsePivotPoint)
        {
            SetParallaxFromPivot(context);
        }
        else
        {
            SetParallaxOnChange(context);
        }
    }

    private void OnPlayerEntersRespawnPoint(EventContextBase context)
    {
        UpdateChildrenRespawnPoints();
    }

    private void CameraReadyAfterRespawnEvent(EventContextBase context)
    {
        var contextCasted = (CameraReadyAfterRespawnContext)context;
        RespawnParallaxObjects();
        PreviousCamPos = contextCasted.CameraTransform.position;
        ParallaxingEnabled = true;
    }

    private void OnPlayerDies(EventContextBase context)
    {
        // Parallax stops from death until the camera reports it is ready, so the death camera
        // moves don't move the layers.
        ParallaxingEnabled = false;
    }

    /// <summary>
    /// Only direct children are cached, and each one gets a ParallaxItem for pivot mode, so calling
    /// this twice adds duplicate components.
    /// </summary>
    private void PrecacheChildrenRenderersAndTransforms()
    {
        foreach (var parallaxPlane in ParallaxPlanes)
        {
            Log("Caching children renderers, transforms and respawn points for plane " + parallaxPlane.PlaneName);
            parallaxPlane.ChildrenTransformsAndRespawnPositions = new Dictionary<Transform, Vector3>();
            parallaxPlane.ChildrenRenderers = new List<Renderer>();
            parallaxPlane.ParallaxItems = new List<ParallaxItem>();
            foreach (Transform child in parallaxPlane.ParallaxPlaneObject.transform)
            {
                parallaxPlane.ChildrenTransformsAndRespawnPositions.Add(child, child.position);
                // A child with no Renderer gets no renderer entry, so it does not move in delta mode.
                var childRenderer = child.GetComponent<Renderer>();
                if (childRenderer != null)
                {
                    parallaxPlane.ChildrenRenderers.Add(childRenderer);
                }
                parallaxPlane.ParallaxItems.Add(child.gameObject.AddComponent<ParallaxItem>());
            }
        }
    }

    private void UpdateChildrenRespawnPoints()
    {
        foreach (var parallaxPlane in ParallaxPlanes)
        {
            Log("Updating children respawn points for plane " + parallaxPlane.PlaneName);
            foreach (Transform child in parallaxPlane.ParallaxPlaneObject.transform)
            {
                // A child added after Start is a new key here, but it has no renderer entry, so it
                // does not move.
                parallaxPlane.ChildrenTransformsAndRespawnPositions[child] = child.position;
            }
        }
    }

    private void RespawnParallaxObjects()
    {
        foreach (var parallaxPlane in ParallaxPlanes)
        {
            Log("Respawning children for plane " + parallaxPlane.PlaneName);
            foreach (KeyValuePair<Transform, Vector3> entry in parallaxPlane.ChildrenTransformsAndRespawnPositions)
            {
                entry.Key.position = entry.Value;
            }
        }
    }

    /// <summary>
    /// Delta mode: layers move by the camera's step times the scale, the opposite way. A camera
    /// step of +2 on x with scale 0.5 moves them -1.
    /// </summary>
    private void SetParallaxOnChange(EventContextBase context)
    {
        var contextCasted = (CameraMovesContext) context;
        if(ParallaxingEnabled)
        {
            float deltaX = PreviousCamPos.x - contextCasted.CameraTransform.position.x;
            float deltaY = PreviousCamPos.y - contextCasted.CameraTransform.position.y;

            foreach (var parallaxPlane in ParallaxPlanes)
            {
                if (parallaxPlane.ParallaxingEnabled)
                {
                    var planeParallaxDeltaX = deltaX*parallaxPlane.XVelocityScale;
                    var planeParallaxDeltaY = deltaY*parallaxPlane.YVelocityScale;

                    foreach (Renderer child in parallaxPlane.ChildrenRenderers)
                    {
                        if (parallaxPlane.MoveOnlyVisibleChildren)
                        {
                            // Children off-screen stay put here, so they drift out of step with
                            // the visible ones until the next respawn.
                            if (child.isVisible)
                            {
                                child.transform.position += new Vector3(planeParallaxDeltaX, planeParallaxDeltaY, 0);
                            }
                        }
                        else
                        {
                            child.transform.position += new Vector3(planeParallaxDeltaX, planeParallaxDeltaY, 0);
                        }
                    }
                }
            }		
		    // setting position
            PreviousCamPos = contextCasted.CameraTransform.position;
        }
    }

    /// <summary>
    /// Pivot mode places each item at its origin minus camera position times scale, so it does not
    /// build up drift.
    /// </summary>
    private void SetParallaxFromPivot(EventContextBase context)
    {
        var contextCasted = (CameraMovesContext)context;
        if (ParallaxingEnabled)
        {
            foreach (var parallaxPlane in ParallaxPlanes)
            {
                if (parallaxPlane.ParallaxingEnabled)
                {
                    for (int i = 0; i < parallaxPlane.ParallaxItems.Count; i++)
                    {
                        // ParallaxItems holds every direct child, visible or not;
                        // MoveOnlyVisibleChildren is not used here.
                        parallaxPlane.ParallaxItems[i].SetPosition(contextCasted.CameraTransform.position, -parallaxPlane.XVelocityScale, -parallaxPlane.YVelocityScale);
                    }
                }
            }
        }
    }
}
