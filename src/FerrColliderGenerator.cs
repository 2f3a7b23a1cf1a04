using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds PolygonCollider2D paths on a child "CollidersHolder" from the Ferr2DT_PathTerrain on this
/// object, one collider per enabled side, each with its own material, thickness and surface offset.
/// </summary>
public class FerrColliderGenerator : MyBehaviour
{
    private bool originalCollidersTop;
    private bool originalCollidersLeft;
    private bool originalCollidersRight; 
    private bool originalCollidersBottom;

    private float originalOffsetTop;
    private float originalOffsetLeft;
    private float originalOffsetRight;
    private float originalOffsetBottom;

    #region General setup
    [Header("General setup")]
    public bool GenerateOnStart = true;
    #endregion

    #region Collider setup
    #region Top collider
    [Header("Top collider")]
    public bool GenerateTopCollider = true;
    public PhysicsMaterial2D TopColliderMaterial;
    public float TopColliderThickness = 1;
    public float OffsetTop;
    #endregion
    #region Left collider
    [Header("Left collider")]
    public bool GenerateLeftCollider = true;
    public PhysicsMaterial2D LeftColliderMaterial;
    public float LeftColliderThickness = 1;
    public float OffsetLeft;
    #endregion
    #region Right collider
    [Header("Right collider")]
    public bool GenerateRightCollider = true;
    public PhysicsMaterial2D RightColliderMaterial;
    public float RightColliderThickness = 1;
    public float OffsetRight;
    #endregion
    #region Bottom collider
    [Header("Bottom collider")]
    public bool GenerateBottomCollider = false;
    public PhysicsMaterial2D BottomColliderMaterial;
    public float BottomColliderThickness = 1;
    public float OffsetBottom;
    #endregion
    #endregion

    /// <summary>
    /// Runs generation at play time with calledFromEditor false, so old colliders are removed with
    /// Destroy rather than DestroyImmediate.
    /// </summary>
    public override void Start()
    {
        base.Start();
        if (GenerateOnStart)
            GenerateColliders(false);
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
    }

    /// <summary>
    /// Generates new colliders according to the setup defined. (Requires Ferr2DT_PathTerrain on the same object)
    /// Removes any previous colliders on the holder
    /// </summary>
    public GameObject GenerateColliders(bool calledFromEditor)
    {
        Ferr2DT_PathTerrain pathTerrain = GetComponent<Ferr2DT_PathTerrain>();
        if (pathTerrain == null)
            return null;

        // Find the collider holder or create it at position zero
        Transform collidersHolder = pathTerrain.transform.Find("CollidersHolder");        
        if (collidersHolder != null)
        {
            Log("Fetching ColliderHolder");
            PolygonCollider2D[] colliders = collidersHolder.GetComponents<PolygonCollider2D>();
            foreach (PolygonCollider2D col in colliders)
            {
                Log("Removing old PolygonCollider2D on the ColliderHolder");
                // Destroy only takes effect at the end of the frame, so at runtime the old
                // colliders still exist while the new ones are added below.
                if (!calledFromEditor)
                    Destroy(col);
                else
                    DestroyImmediate(col);
            }
        }
        else
        {
            Log("Creating new ColliderHolder");
            GameObject go = new GameObject("CollidersHolder");
            collidersHolder = go.transform;
            collidersHolder.transform.position = Vector3.zero;
            // worldPositionStays is false, so the holder keeps a zero local offset under the
            // terrain and the generated paths line up with its local vertices.
            collidersHolder.transform.SetParent(pathTerrain.transform, false);
        }
        // If no layer is named "Ground", NameToLayer returns -1 and assigning that layer fails.
        collidersHolder.gameObject.layer = LayerMask.NameToLayer("Ground");

        // Each side gets its own call, so each enabled side becomes a separate PolygonCollider2D
        // with its own material and thickness.
        if (GenerateTopCollider)
            RecreateFerrCollider2D(pathTerrain, collidersHolder, true, false, false, false, TopColliderMaterial, TopColliderThickness);
        if (GenerateLeftCollider)
            RecreateFerrCollider2D(pathTerrain, collidersHolder, false, true, false, false, LeftColliderMaterial, LeftColliderThickness);
        if (GenerateRightCollider)
            RecreateFerrCollider2D(pathTerrain, collidersHolder, false, false, true, false, RightColliderMaterial, RightColliderThickness);
        if (GenerateBottomCollider)
            RecreateFerrCollider2D(pathTerrain, collidersHolder, false, false, false, true, BottomColliderMaterial, BottomColliderThickness);
        
        return collidersHolder.gameObject;
    }

    /// <summary>
    /// Specialised method to create a terrain collider around the attached Ferr_PathTerrain
    /// </summary>
    /// <param name="component">Contains terrain settings</param>
    /// <param name="collidersHolder">Receives the generated PolygonCollider2D</param>
    /// <param name="createColliderTop">If a collider should be generated based on the top vertices</param>
    /// <param name="createColliderBottom">If a collider should be generated based on the bottom vertices</param>
    /// <param name="createColliderLeft">If a collider should be generated on the left</param>
    /// <param name="createColliderRight">If a collider should be generated on the right</param>
    /// <param name="colliderMaterial">PhysicsMaterial2D of the PolygonCollider2D</param>
    /// <param name="colliderThickness">The thickness of the collider</param>
    private void RecreateFerrCollider2D(Ferr2DT_PathTerrain component, Transform collidersHolder, bool createColliderTop, bool createColliderLeft, bool createColliderRight, bool createColliderBottom, PhysicsMaterial2D colliderMaterial, float colliderThickness)
    {
        Log("Creating new PolygonCollider2D component on ColliderHolder");

        // Save original values before
        originalCollidersTop = component.collidersTop;
        originalCollidersLeft = component.collidersLeft;
        originalCollidersRight = component.collidersRight;
        originalCollidersBottom = component.collidersBottom;

        // surfaceOffset is indexed top, left, right, bottom, matching the order of the fields
        // below.
        originalOffsetTop = component.surfaceOffset[0];
        originalOffsetLeft = component.surfaceOffset[1];
        originalOffsetRight = component.surfaceOffset[2];
        originalOffsetBottom = component.surfaceOffset[3];

        // Set modified values for collider generation
        component.collidersTop = createColliderTop;
        component.collidersLeft = createColliderLeft;
        component.collidersRight = createColliderRight;
        component.collidersBottom = createColliderBottom;

        component.surfaceOffset[0] = OffsetTop;
        component.surfaceOffset[1] = OffsetLeft;
        component.surfaceOffset[2] = OffsetRight;
        component.surfaceOffset[3] = OffsetBottom;

        PolygonCollider2D collider = collidersHolder.gameObject.AddComponent<PolygonCollider2D>();
        if (colliderMaterial != null)
            collider.sharedMaterial = colliderMaterial;

        // Get vertices from created colliders
        List<List<Vector2>> vertices = component.GetColliderVerts();

        // Set PolygonCollider2D properties
        collider.pathCount = vertices.Count;
        for (int i = 0; i < vertices.Count; i++)
        {
            collider.SetPath(i, ExpandColliderPath(vertices[i], colliderThickness).ToArray());
        }

        // Reset original values before termination
        component.collidersTop = originalCollidersTop;
        component.collidersLeft = originalCollidersLeft;
        component.collidersRight = originalCollidersRight;
        component.collidersBottom = originalCollidersBottom;

        component.surfaceOffset[0] = originalOffsetTop;
        component.surfaceOffset[1] = originalOffsetLeft;
        component.surfaceOffset[2] = originalOffsetRight;
        component.surfaceOffset[3] = originalOffsetBottom;
    }

    /// <summary>
    /// Expands the specified collider path by a specific amount
    /// </summary>
    /// <param name="aList">The path points to expand.</param>
    /// <param name="aAmount">The amount to expand it by.</param>
    private static List<Vector2> ExpandColliderPath(List<Vector2> aList, float aAmount)
    {
        // Append the path in reverse order, offset along its normals
        int count = aList.Count;
        // Walking backwards from the original count keeps the appended points out of the loop and
        // closes the outline in reverse order.
        for (int i = count - 1; i >= 0; i--)
        {
            Vector2 normal = Ferr2D_Path.GetNormal(aList, i, false);
            aList.Add(aList[i] + new Vector2(normal.x * aAmount, normal.y * aAmount));
        }
        return aList;
    }
}
