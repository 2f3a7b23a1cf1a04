/*
 * Plays a memento's narration clip on demand. SetClip stops any playback and decides whether
 * reading is allowed, and ToggleReading then starts or stops the source.
 */
using UnityEngine;

namespace GALDEVIO.UI.Memento
{
    public class DetailsReaderComponent : MonoBehaviour
    {
        public AudioSource ReadingSource;

        private bool CanRead = false;

        public void ToggleReading(bool read)
        {
            // Ignored until a non-null clip has been set.
            if (CanRead == false) return;

            if (read)
            {
                ReadingSource.Play();
            }
            else if (ReadingSource.isPlaying)
            {
                ReadingSource.Stop();
            }
        }

        public void SetClip(AudioClip clip)
        {
            if (ReadingSource.isPlaying)
            {
                ReadingSource.Stop();
            }

            // A null clip leaves the previous clip on the source but blocks playback.
            CanRead = clip != null;
            if (CanRead)
            {
                ReadingSource.clip = clip;
            }
            
        }
    }
}
