/*
 * Plays a flipbook of Texture2D assets loaded from a Resources folder, building a new Sprite for
 * each frame at picturesPerSecond in real time. After the last frame the index wraps to zero.
 * Without loop, play turns off and the renderer's sprite is cleared.
 */
using UnityEngine;
using System.Collections;

public class SpriteCutscenePlayer : MonoBehaviour
{
    [SerializeField] public string imagesFolderName = string.Empty;
    [SerializeField] public float picturesPerSecond = 24.0f;
    [SerializeField] public bool loop = true;
    [SerializeField] public bool play = true;

    private ArrayList pictures = new ArrayList();
    private int currentIndex = 0;
    private float nextPictureTime;
    private SpriteRenderer spriteRenderer;
    private float pictureRate;
    private Texture2D nextTexture;

    private void Start()
    {
        // The path is relative to a Resources folder. Frames play in the order LoadAll returns
        // them.
        Object[] objects = Resources.LoadAll(imagesFolderName, typeof(Texture2D));
        for (int i = 0; i < objects.Length; i++)
        {
            pictures.Add(objects[i]);
        }

        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    private void Update()
    {
        // realtimeSinceStartup ignores Time.timeScale, so frames keep advancing while the game is
        // paused. At most one frame advances per Update, so a low frame rate slows playback below
        // picturesPerSecond.
        if (play && Time.realtimeSinceStartup > nextPictureTime)
        {
            // For example, 24 pictures per second gives about 0.0417 seconds between frames.
            pictureRate = 1.0f / picturesPerSecond;
            nextPictureTime = Time.realtimeSinceStartup + pictureRate;
            nextTexture = (Texture2D)(pictures[currentIndex]);
            // The pivot is at the centre, and the Rect covers the whole texture.
            Sprite newSprite = Sprite.Create(nextTexture, new Rect(0, 0, nextTexture.width, nextTexture.height), new Vector2(0.5f, 0.5f));
            spriteRenderer.sprite = newSprite;
            currentIndex++;

            if (currentIndex >= pictures.Count)
            {
                currentIndex = 0;
                if (!loop)
                {
                    play = false;
                }
            }
        }

        // While not playing, the sprite is cleared every frame.
        if (!play)
        {
            spriteRenderer.sprite = null;
        }
    }
}
