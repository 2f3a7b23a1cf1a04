/*
 * Plays a blood-splash animation on the overlay each time the player loses health. It steps
 * through three animator states in turn, so consecutive hits show different splashes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GALDEVIO.UI
{
    public class DamageOverlayController : MyBehaviour
    {
        private Animator anim = null;
        private int lastSplashID = 0;
        private List<string> splashTriggers = new List<string>() {
            "BloodSplash1Anim",
            "BloodSplash2Anim",
            "BloodSplash3Anim"
        };

        public override void Awake()
        {
            base.Awake();

            anim = gameObject.GetComponent<Animator>();
            // A random starting index keeps the rotation from always beginning with the same
            // splash.
            lastSplashID = Random.Range(0, splashTriggers.Count);
        }

        protected override void SubscribeForEvents()
        {
            this.Subscribe<PlayerHealthChangesEvent>(onPlayerHealthChange);
        }

        private void onPlayerHealthChange(EventContextBase context)
        {
            PlayerHealthChangesContext healthChanges = context as PlayerHealthChangesContext;
            // Healing and zero changes are ignored.
            if (healthChanges.HealthChange < 0)
            {
                playRandomSplash();
            }
        }

        private void playRandomSplash()
        {
            // Advances to the next state and wraps around: with three entries, index 2 becomes (2
            // + 1) % 3 = 0.
            lastSplashID = (lastSplashID + 1) % splashTriggers.Count;
            // Normalized time 0 on layer 0 restarts the state from its first frame, even if that
            // splash is still playing.
            anim.Play(splashTriggers[lastSplashID], 0, 0.0f);
        }
    }
}
