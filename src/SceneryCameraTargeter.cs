/*
 * Holds a scenery camera and a render texture, whose Start does nothing.
 */
using UnityEngine;

public class SceneryCameraTargeter : MonoBehaviour {
    public Camera SceneryCamera;
    public RenderTexture Target;
    void Start () {

    }
}
