/*
 * Places its object at the camera position times a scale plus the world position captured on first
 * call; for example, camera x 10, scale -0.5 and origin x 3 give x = -2.
 */
using UnityEngine;

public class ParallaxItem : MonoBehaviour
{
    [HideInInspector]
    public Vector2 OriginPosition;
    
    [HideInInspector]
    public bool Initialized;

    public void SetPosition(Vector2 cameraPosition, float scaleX, float scaleY)
    {
        if (!Initialized)
        {
            Initialized = true;
            OriginPosition = transform.position;
        }
        transform.position = new Vector3(cameraPosition.x*scaleX + OriginPosition.x, cameraPosition.y*scaleY + OriginPosition.y);
    }
}
