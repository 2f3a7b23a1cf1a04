/*
 * Renders a child scenery camera into a display-sized texture and outputs that texture as this
 * camera's image.
 */
using UnityEngine;

public class SceneryUnifier : MonoBehaviour {

    public RenderTexture sceneryTex;

	void Start () {
        SceneryCameraTargeter scam = GetComponentInChildren<SceneryCameraTargeter>();

        sceneryTex = new RenderTexture(Display.displays[0].renderingWidth, Display.displays[0].renderingHeight, 1);
        scam.SceneryCamera.targetTexture = sceneryTex;
	}

    public void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // The incoming source image is ignored; only the scenery texture is written to the
        // destination.
        Graphics.Blit(sceneryTex, destination);
    }
}
