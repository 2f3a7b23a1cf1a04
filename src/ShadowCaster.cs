/*
 * Each unpaused frame, casts a ray down from just above the object and places the shadow sprite on
 * the first shadow-mask surface hit. The shadow fades and shrinks the farther that surface lies;
 * with no hit, the sprite is made fully transparent.
 */
using UnityEngine;

public class ShadowCaster : MyBehaviour
{
    public Transform ShadowObject;
    public BoxCollider2D TargetCollider;
    SpriteRenderer ShadowSpriteRenderer;
    Vector2 CastOffset;

    public float RaycastLength = 2;
    public Vector2 ShadowOffset = new Vector2(0, 0);
    public Vector2 InclinedPlanePositionAdjustment = new Vector2(0, -0.3f);

    public override void Start()
    {
        base.Start();
        ShadowSpriteRenderer = ShadowObject.GetComponent<SpriteRenderer>();
    }
    public override void PausableUpdate()
    {
        base.PausableUpdate();
        ShadowSingleLinecast();
    }

    void ShadowSingleLinecast()
    {
        Vector2 pos = (Vector2)transform.position + CastOffset;
        pos.y += 0.1f;
        RaycastHit2D ray = Physics2D.Raycast(pos, -Vector2.up, RaycastLength, MasksHolder.Instance.ShadowMask);
        //This field can be null if there is not a single obstacle in range, me must
        //perform this check as every other type would crash the code on the next line
        if (ray.transform != null)
        {
            Vector2 rayPoint = ray.point;
            // A normal with a horizontal part above 0.1 marks a slope, and the shadow is shifted
            // by InclinedPlanePositionAdjustment.
            if(Mathf.Abs(ray.normal.x) > 0.1f)
            {
                rayPoint += InclinedPlanePositionAdjustment;
            } 
            // X follows the object and y follows the surface.
            ShadowObject.transform.position = new Vector2(transform.position.x + ShadowOffset.x, rayPoint.y + ShadowOffset.y);
            // With RaycastLength 2 and a distance of 0.5, the fraction is 0.25, so alpha and scale
            // both become 0.75.
            float distanceFraction = (Vector2.Distance(pos, rayPoint) / RaycastLength);
            ShadowSpriteRenderer.color = new Color(1, 1, 1, 1 - distanceFraction);
            ShadowObject.transform.localScale = new Vector2(1 - distanceFraction, 1 - distanceFraction);
        }
        else if (ShadowSpriteRenderer.color.a > 0)
        {
            // Writes only while still visible, so a missing surface does not reassign the colour
            // every frame.
            ShadowSpriteRenderer.color = new Color(1, 1, 1, 0);
        }
    }
}
