/* Class: CutsceneController
 * Manages cutscenes based on player location
 * Subscribes to: OnPlayerEntersCutsceneTrigger
 */

using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;
using Com.LuisPedroFonseca.ProCamera2D;

namespace GALDEVIO.UI
{
    /// <summary>
    /// Plays a video cutscene on a trigger, pausing gameplay sections; two skip inputs end it
    /// early.
    /// </summary>
    public class CutsceneController : MyBehaviour
    {
        private VideoPlayer VPlayer; // clip holder.
        private AudioSource ASource; // audio souce of the clip holder.

        public Transform CutsceneBox;

        public int SkipTime;

        private GUIControl.GameViewMode tempViewMode;

        public override void Awake()
        {
            base.Awake();
            VPlayer = gameObject.GetComponent<VideoPlayer>();
            ASource = gameObject.GetComponent<AudioSource>();

            // Video sound goes through the AudioSource on the same object, using track 0 only.
            VPlayer.audioOutputMode = UnityEngine.Video.VideoAudioOutputMode.AudioSource;
            VPlayer.controlledAudioTrackCount = 1;
            VPlayer.EnableAudioTrack(0, true);
            VPlayer.SetTargetAudioSource(0, ASource);
        }

        public override void Start()
        {
            base.Start();
        }

        protected override void SubscribeForEvents()
        {
            Subscribe<PlayerEntersCutsceneTriggerEvent>(onCutsceneEnter);
            Subscribe<InputCutsceneSkipEvent>(OnCutsceneSkip);
        }

        private void OnCutsceneSkip(EventContextBase context)
        {
            if (VPlayer.isPlaying == true)
            {
                // The first press counts, the second ends the cutscene; the count resets on each
                // new cutscene.
                SkipTime += 1;
                if (SkipTime >= 2)
                {
                    // The skip ends the cutscene itself, so the wait for the clip's end must not end it again.
                    StopAllCoroutines();
                    Notify<ToggleSectionsEvent>(new ToggleEventContext(this, true, 0, false, 0f, null));
                    CutsceneBox.transform.position = new Vector3(-1000, -1000);
                    ProCamera2DTransitionsFX.Instance.TransitionEnter();
                    Debug.Log("Cutscene End");
                    Notify<CutsceneEndsEvent>(new EventContextBase(this));
                    VPlayer.Stop();
                    // Restores the view mode saved when the cutscene began.
                    UIControll.instance.ViewMode = tempViewMode;
                    SkipTime = 0;
                }
            }

        }

        // Method: onCutsceneEnter
        // Handle the enter cutscene trigger event to allow the cutscene to play
        private void onCutsceneEnter(EventContextBase context)
        {
            // Saved before switching so the previous mode can be restored at the end.
            tempViewMode = UIControll.instance.ViewMode;
            SkipTime = 0;
            UIControll.instance.ViewMode = GUIControl.GameViewMode.Cutscene;
            PlayerEntersCutsceneTriggerContext cutsceneContext = context as PlayerEntersCutsceneTriggerContext;
            Notify<CutsceneStartsEvent>(new EventContextBase(this));
            VideoClip cutscene = cutsceneContext.CutsceneToPlay;

            // A cutscene already playing is stopped before its clip is replaced.
            if (VPlayer.isPlaying)
            {
                VPlayer.Stop();
            }

            VPlayer.clip = cutscene;
            StartCoroutine(WaitBeforePlaying());
        }

        public IEnumerator WaitBeforePlaying()
        {
            ProCamera2DTransitionsFX.Instance.TransitionExit();
            Debug.Log("Preparing Cutscene.");
            VPlayer.Prepare();
            // Waits until the clip is prepared before Play.
            while(!VPlayer.isPrepared)
            {
                yield return new WaitForFixedUpdate();
            }
            CutsceneBox.position = GameControl.Instance.Player.transform.position;
            Notify<ToggleSectionsEvent>(new ToggleEventContext(this, false, 0, false, 0f, null));
            VPlayer.Play();
            Debug.Log("Audio track count "+VPlayer.audioTrackCount);
            StartCoroutine(playingCutscene());
        }

        private IEnumerator playingCutscene()
        {
            bool start = false;
            float time = 0;
            // Waits for playback to really start, giving up after the clip's length; otherwise the
            // next loop could end at once.
            while(VPlayer.clip != null && time < VPlayer.clip.length && !start)
            {
                yield return new WaitForFixedUpdate();
                time += Time.fixedDeltaTime;
                start = VPlayer.isPlaying;
            }

            while(VPlayer.isPlaying)
            {
                yield return new WaitForEndOfFrame();
            }

            Notify<ToggleSectionsEvent>(new ToggleEventContext(this, true, 0, false, 0f, null));
            // Waits one physics step after sections are turned back on before moving the box away.
            yield return new WaitForFixedUpdate();
            CutsceneBox.transform.position = new Vector3(-1000, -1000);
            ProCamera2DTransitionsFX.Instance.TransitionEnter();
            Debug.Log("Cutscene End");
            Notify<CutsceneEndsEvent>(new EventContextBase(this));
            VPlayer.Stop();
            UIControll.instance.ViewMode = tempViewMode;
        }
    }
}
