/*
 * Shows a MovieTexture on this object's RawImage as soon as it wakes. The movie plays while the
 * component is enabled and pauses while it is disabled, so re-enabling resumes playback instead of
 * restarting it.
 */
using UnityEngine;
using UnityEngine.UI;

public class CutscenePlayerBasic : MonoBehaviour
{
    [SerializeField] public MovieTexture Cutscene;
    RawImage ThisRawImage;
    [SerializeField] public bool EnableLogging = true;
    [SerializeField] public bool Loop = true;

    private void Awake()
    {
        ThisRawImage = GetComponent<RawImage>();
        ThisRawImage.enabled = true;
        ThisRawImage.texture = Cutscene;
        Cutscene.loop = Loop;
    }

    private void OnEnable()
    {
        Cutscene.Play();
    }

    private void OnDisable()
    {
        Cutscene.Pause();
    }
}
