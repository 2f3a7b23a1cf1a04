/*
 * Drives a dialogue from a DialogueStartEvent to a DialogueEndsEvent. Starting switches the view
 * mode to Dialogue, plays the panel's opening animation, sets up enumerators over the lines and
 * optional audio clips, requests localized character names and hands the first line to
 * DialogueUIView. Each next-message input either completes the line being typed or advances to the
 * next one. After the last line it stops audio and plays the closing animation, and a coroutine
 * waits for the closed state before notifying the end and returning to InGameFree.
 */
using UnityEngine;

namespace GALDEVIO.UI
{
    public class DialogueUIController : MyBehaviour
    {
        private Animator dialoguePanelAnim;

        private DialogueUIView dialogueView;

        private DialogueObject currentDialogueObject;

        private System.Collections.Generic.IEnumerator<ReplicaModel> replicasEnumerator;
        /// <summary>
        /// Null when the dialogue has no clips; lines then advance without audio.
        /// </summary>
        private System.Collections.Generic.IEnumerator<AudioClip> replicasAudioEnumerator;

        /// <summary>
        /// Non-null only while the closing animation runs; next-message input is ignored during
        /// that time.
        /// </summary>
        private Coroutine closingDialoguePanelCoroutine;

        public override void Awake()
        {
            base.Awake();

            this.dialoguePanelAnim = gameObject.GetComponent<Animator>();

            this.dialogueView = gameObject.GetComponent<DialogueUIView>();
        }

        protected override void SubscribeForEvents()
        {
            Subscribe<DialogueStartEvent>(onDialogueStarts, false);
            Subscribe<InputNextDialogueMsgEvent>(onNextReplicaRequest, false);
        }

        private void onDialogueStarts(EventContextBase context)
        {
            UIControll.instance.ViewMode = GUIControl.GameViewMode.Dialogue;

            this.currentDialogueObject = (context as DialogueEventContext).Dialogue;

            dialoguePanelAnim.Play("EnablingDialoguesPanelAnim", 0, 0);

            // Reset followed by MoveNext positions the enumerator on the first line. Current is
            // read below without a check, so Lines must hold at least one entry.
            replicasEnumerator = ((System.Collections.Generic.IEnumerable<ReplicaModel>)currentDialogueObject.Lines).GetEnumerator();
            replicasEnumerator.Reset();
            replicasEnumerator.MoveNext();

            if (currentDialogueObject.GetLinesAudios != null && currentDialogueObject.GetLinesAudios.Length > 0)
            {
                replicasAudioEnumerator = ((System.Collections.Generic.IEnumerable<AudioClip>)currentDialogueObject.GetLinesAudios).GetEnumerator();
                replicasAudioEnumerator.Reset();
                replicasAudioEnumerator.MoveNext();

                playAudioClip(replicasAudioEnumerator.Current);
            }
            else
            {
                replicasAudioEnumerator = null;
            }

            // CharactersTextRes on this object is read right after Notify returns, so the names
            // have to be filled in during the notification.
            GALDEVIO.Localization.OnCharacterNamesRequestObject charactersOrder = new GALDEVIO.Localization.OnCharacterNamesRequestObject(this);
            Notify<GALDEVIO.Localization.OnCharacterNamesRequest>(charactersOrder, false);

            // Seeds the view's right side with the first right-side speaker and its left side with
            // the JACK sprite mapping.
            dialogueView.InitSprites(currentDialogueObject.GetFirstRightSideTalkingCharacter(),
                currentDialogueObject.GetSpriteMapping(Character.JACK), charactersOrder.CharactersTextRes);

            dialogueView.SetReplica(replicasEnumerator.Current, 
                currentDialogueObject.GetSpriteMapping(replicasEnumerator.Current.GetTalkingCharacter));
        }

        private void onNextReplicaRequest(EventContextBase context)
        {
            // check if coroutine was ran
            if (closingDialoguePanelCoroutine != null)
                return;

            // While the typewriter is still running, a press completes the current line instead of
            // advancing.
            if (!dialogueView.IsBeingDisplayedDialogue())
            { 
                // next dialogue
                if (replicasEnumerator.MoveNext())
                {
                    dialogueView.SetReplica(replicasEnumerator.Current, 
                        currentDialogueObject.GetSpriteMapping(replicasEnumerator.Current.GetTalkingCharacter));

                    if (replicasAudioEnumerator != null)
                    {
                        // If there are fewer clips than lines, MoveNext fails and the last clip
                        // is passed on.
                        playAudioClip(replicasAudioEnumerator.MoveNext() ? replicasAudioEnumerator.Current
                            : currentDialogueObject.GetLinesAudios[currentDialogueObject.GetLinesAudios.Length - 1]);
                    }
                        
                }
                else
                {
                    stopAudioClip();

                    dialoguePanelAnim.Play("DisablingDialoguesPanelAnim", 0, 0);

                    // The end event waits for this coroutine, so it fires only after the panel has
                    // fully closed.
                    closingDialoguePanelCoroutine = StartCoroutine(waitForClosingDialogueAnim());
                }
            }
            else
            {
                dialogueView.FinishDisplayingDialogue(replicasEnumerator.Current.ReplicaText);
            }
        }

        private System.Collections.IEnumerator waitForClosingDialogueAnim()
        {
            // Polls once per frame until the animator reaches the closed state; if that state is
            // never reached, the dialogue never ends.
            while (!dialoguePanelAnim.GetCurrentAnimatorStateInfo(0).IsName("DisabledDialoguesPanelState"))
            {
                yield return new WaitForEndOfFrame();
            }

            Notify<DialogueEndsEvent>(new DialogueEndsEventContext(this, this.currentDialogueObject), false);

            // Returns to InGameFree rather than to a mode saved at the start of the dialogue.
            UIControll.instance.ViewMode = GUIControl.GameViewMode.InGameFree;

            // Cleared last, which opens next-message input again.
            closingDialoguePanelCoroutine = null;
        }

        private void playAudioClip(AudioClip clip)
        {
            SoundMasterControl.Instance.PlayDialogueLine(clip);
        }

        private void stopAudioClip()
        {
            // Stops the line by passing null to the same call that plays a line.
            SoundMasterControl.Instance.PlayDialogueLine(null);
        }
    }

}
