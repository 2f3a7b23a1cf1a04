using UnityEngine;

/// <summary>
/// Flash light that fades from intensity 7 and destroys its object once the intensity reaches zero.
/// </summary>
public class lightScript : MonoBehaviour
{

    bool Impact;
    public float Sqr;

    void Start()
    {
        Impact = true;
        gameObject.GetComponent<Light>().intensity = 7;
        // Signed square of the start intensity: 7 gives 49, and a negative intensity would give a
        // negative value.
        Sqr = gameObject.GetComponent<Light>().intensity * gameObject.GetComponent<Light>().intensity * (gameObject.GetComponent<Light>().intensity < 0 ? -1.0f : 1.0f);
    }

    void Update()
    {
        if (Impact)
        {
            // The drop per frame is Sqr * 0.0001 * 60 * 60 * deltaTime, so it is the same per second at any frame rate;
            // at 60 fps it is 49 * 0.0001 * 60 ≈ 0.29 per frame.
            gameObject.GetComponent<Light>().intensity -= (((Time.deltaTime * 60f * 60f) * Sqr) * 0.0001f);
            if (gameObject.GetComponent<Light>().intensity <= 0)
            {
                Destroy(gameObject);

            }
        }
    }
}
