/*
 * Presents one dialogue line at a time. A typewriter coroutine writes the text, the speaker's name
 * and portrait appear on the left or right, and name labels and portraits are focused through
 * animator triggers. The left side has a single portrait, while the right side cycles through
 * portrait slots: a new right speaker fades the name label out and back in and moves the portrait
 * to the next slot through the content animator. DialogueUIController calls InitSprites once per
 * dialogue, then SetReplica for each line, and checks IsBeingDisplayedDialogue before advancing.
 */
using System.Collections;
using System.Text;

using TMPro;
using UnityEngine;
using UnityEngine.UI;

using GALDEVIO.Localization;

namespace GALDEVIO.UI
{
    public class DialogueUIView : MonoBehaviour
    {
        /// <summary>
        /// The full time of a right-side name swap; the fade out and the fade in each take half of
        /// it.
        /// </summary>
        [SerializeField]
        private float characterNameTextAnimTime;

        [SerializeField]
        private TMP_Text leftTalkingCharacterNameText;
        [SerializeField]
        private TMP_Text rightTalkingCharacterNameText;
        [SerializeField]
        private TMP_Text dialogueContentText;

        [SerializeField]
        private Animator buttonTipsFadingAnim;

        [Header("Right side")]
        [SerializeField]
        private Animator rightCharactersContentAnim;
        /// <summary>
        /// Portrait slots used in turn for right-side speakers. currentRightSideCharacterID indexes
        /// the slot now shown, and the content animator needs states named after each index.
        /// </summary>
        [SerializeField]
        private TalkingCharacter[] rightTalkingCharacters;

        private Character currentRightSideCharacter;

        [Header("Left side")]
        [SerializeField]
        private TalkingCharacter leftTalkingCharacter;

        private Animator leftTalkingTextAnim;
        private Animator rightTalkingTextAnim;

        private int currentRightSideCharacterID;

        private Side currentActivatedSide;
        /// <summary>
        /// The one portrait animator last given Activate, or null; activateSpriteAnim and
        /// swapRightSideCharacters keep at most one portrait active.
        /// </summary>
        private Animator currentEnabledCharacterAnim;

        private CharactersTextResources charactersTextRes;

        private Coroutine rightSideNameSwappingCoroutine;
        private Coroutine displayingDialogueTextCoroutine;
        private Coroutine swappingCharacterCoroutine;

        void Awake()
        {
            leftTalkingTextAnim = leftTalkingCharacterNameText.gameObject.GetComponent<Animator>();
            rightTalkingTextAnim = rightTalkingCharacterNameText.gameObject.GetComponent<Animator>();
        }

        public void InitSprites(DialogueObject.SpriteMapping rightSideCharacterMapping, DialogueObject.SpriteMapping leftSideCharacterMapping,
            CharactersTextResources charactersTextRes)
        {
            // The handles are cleared, not stopped, so a coroutine still running from an earlier
            // dialogue keeps going.
            currentRightSideCharacterID = 0;
            rightSideNameSwappingCoroutine = null;
            swappingCharacterCoroutine = null;
            displayingDialogueTextCoroutine = null;

            rightTalkingCharacters[currentRightSideCharacterID].CharacterImg.sprite = rightSideCharacterMapping.Sprite;
            currentRightSideCharacter = rightSideCharacterMapping.Character;

            leftTalkingCharacter.CharacterImg.sprite = leftSideCharacterMapping.Sprite;

            // The labels start with the enum names; SetReplica replaces them with localized names.
            rightTalkingCharacterNameText.text = rightSideCharacterMapping.Character.ToString(); 
            leftTalkingCharacterNameText.text = leftSideCharacterMapping.Character.ToString();

            // Played at normalized time 1 to jump straight to the end of slot 0's enabled state.
            rightCharactersContentAnim.Play("Character000EnabledState", 0, 1);
            leftTalkingTextAnim.Play("UnfocusedState", 0, 0);
            rightTalkingTextAnim.Play("UnfocusedState", 0, 0);

            this.charactersTextRes = charactersTextRes;
        }

        /// <summary>
        /// True while the typewriter coroutine runs; the coroutine clears its own handle when it
        /// finishes, and FinishDisplayingDialogue clears it when the line is cut short.
        /// </summary>
        public bool IsBeingDisplayedDialogue()
        {
            return displayingDialogueTextCoroutine != null;
        }

        public void FinishDisplayingDialogue(string dialogueText)
        {
            // stop user typewriter effect
            if (displayingDialogueTextCoroutine != null)
            {
                StopCoroutine(this.displayingDialogueTextCoroutine);
                displayingDialogueTextCoroutine = null;
            }

            this.dialogueContentText.text = dialogueText;

            enableTipButton();
        }

        /// <summary>
        /// Starts typing the line and then updates the speaking side; any Character value other
        /// than 0 is treated as a right-side speaker.
        /// </summary>
        public void SetReplica(ReplicaModel replica, DialogueObject.SpriteMapping characterMapping)
        {
            disableTipButton();

            this.displayingDialogueTextCoroutine = StartCoroutine(displayingDialogueText(replica.ReplicaText));

            if (characterMapping.Character != 0) // RIGHT
            {
                // A new right speaker restarts both the name fade and the slot swap, stopping any
                // earlier runs so two swaps never overlap.
                if (characterMapping.Character != currentRightSideCharacter)
                {
                    if (swappingCharacterCoroutine != null)
                        StopCoroutine(swappingCharacterCoroutine);
                    currentRightSideCharacter = characterMapping.Character;

                    if (rightSideNameSwappingCoroutine != null)
                        StopCoroutine(rightSideNameSwappingCoroutine);
                    rightSideNameSwappingCoroutine = StartCoroutine(swappingRightCharacterNameText(rightTalkingCharacterNameText, 
                        charactersTextRes.GetCharacterName(replica.GetTalkingCharacter)));

                    // StartCoroutine runs swapRightSideCharacters up to its first yield right
                    // away, so currentRightSideCharacterID has already moved to the new slot when
                    // the sprite is assigned below.
                    swappingCharacterCoroutine = StartCoroutine(swapRightSideCharacters());
                }
                else
                {
                    rightTalkingCharacterNameText.text = charactersTextRes.GetCharacterName(replica.GetTalkingCharacter);
                    // For the same speaker, the name is refreshed without a fade and that slot's
                    // portrait animator becomes the active one.
                    activateSpriteAnim(rightTalkingCharacters[currentRightSideCharacterID].CharacterImgAnim);
                }

                focusCharacterName(rightTalkingTextAnim, leftTalkingTextAnim);

                rightTalkingCharacters[currentRightSideCharacterID].CharacterImg.sprite = characterMapping.Sprite;

                currentActivatedSide = Side.RIGHT;
            }
            else
            {
                // A left-side line moves the name focus left and activates the single left
                // portrait animator.
                focusCharacterName(leftTalkingTextAnim, rightTalkingTextAnim);
                leftTalkingCharacterNameText.text = charactersTextRes.GetCharacterName(replica.GetTalkingCharacter);

                leftTalkingCharacter.CharacterImg.sprite = characterMapping.Sprite;

                activateSpriteAnim(leftTalkingCharacter.CharacterImgAnim);
                currentActivatedSide = Side.LEFT;
            }
        }

        private System.Collections.IEnumerator displayingDialogueText(string dialogueText)
        {
            StringBuilder sb = new StringBuilder(dialogueText.Length);
            dialogueContentText.text = string.Empty;

            for (int i = 0; i < dialogueText.Length; i++)
            {
                sb.Append(dialogueText[i]);

                dialogueContentText.text = sb.ToString();

                // Adds one character per fixed-update step, so a 40-character line takes 40
                // physics steps.
                yield return new WaitForFixedUpdate();
            }

            enableTipButton();

            displayingDialogueTextCoroutine = null;
        }

        private void enableTipButton()
        {
            // Triggers only from a Disabled-tagged state or during a transition, so repeated calls
            // while already enabled add no extra trigger.
            if (buttonTipsFadingAnim.GetCurrentAnimatorStateInfo(0).IsTag("Disabled") || buttonTipsFadingAnim.IsInTransition(0))
            {
                buttonTipsFadingAnim.SetTrigger("Enable");
            }
        }

        private void disableTipButton()
        {
            // Mirrors enableTipButton, acting only from an Enabled-tagged state or mid-transition.
            if (buttonTipsFadingAnim.GetCurrentAnimatorStateInfo(0).IsTag("Enabled") || buttonTipsFadingAnim.IsInTransition(0))
            {
                buttonTipsFadingAnim.SetTrigger("Disable");
            }
        }

        private System.Collections.IEnumerator swapRightSideCharacters()
        {
            int previousID = currentRightSideCharacterID;
            // Advances to the next slot with wrap-around; with two slots the ID alternates 0, 1,
            // 0.
            currentRightSideCharacterID = (currentRightSideCharacterID + 1) % rightTalkingCharacters.Length;

            // Deactivate the animator
            if (currentEnabledCharacterAnim != null && currentEnabledCharacterAnim.Equals(rightTalkingCharacters[previousID].CharacterImgAnim))
            {
                rightTalkingCharacters[previousID].CharacterImgAnim.SetTrigger("Deactivate");
                currentEnabledCharacterAnim = null;

                // wait for sprite disabling
                while (!(rightTalkingCharacters[previousID].CharacterImgAnim.GetCurrentAnimatorStateInfo(0).IsName("InactiveCharacterSpriteState")))
                {
                    yield return new WaitForEndOfFrame();
                }
            }
            else if (currentEnabledCharacterAnim != null)
            {
                // A different portrait, such as the left one, is deactivated without waiting for
                // it.
                currentEnabledCharacterAnim.SetTrigger("Deactivate");
                currentEnabledCharacterAnim = null;
            }


            // Set the sprite via content animator
            rightCharactersContentAnim.SetTrigger(string.Format("Character{0}Enable", currentRightSideCharacterID));

            // Waits frame by frame until the content animator reaches the state tagged for the new
            // index, for example Enabled1 after Character1Enable.
            while (!rightCharactersContentAnim.GetCurrentAnimatorStateInfo(0).IsTag(string.Format("Enabled{0}", currentRightSideCharacterID)))
            {
                yield return new WaitForEndOfFrame();
            }

            // Activates the new slot only if no other portrait became active during the waits.
            if (currentEnabledCharacterAnim == null)
            {
                currentEnabledCharacterAnim = rightTalkingCharacters[currentRightSideCharacterID].CharacterImgAnim;
                currentEnabledCharacterAnim.SetTrigger("Activate");
            }

            swappingCharacterCoroutine = null;
        }

        /// <summary>
        /// Each trigger fires only from the opposite tagged state, so focusing a name that is
        /// already focused does nothing.
        /// </summary>
        private void focusCharacterName(Animator focusAnim, Animator unfocusAnim)
        {
            // Focus side animation
            if (focusAnim.GetCurrentAnimatorStateInfo(0).IsTag("Unfocused"))
            {
                focusAnim.SetTrigger("Focus");
            }

            // Unfocus other side animation
            if (unfocusAnim.GetCurrentAnimatorStateInfo(0).IsTag("Focused"))
            {
                unfocusAnim.SetTrigger("Unfocus");
            }

        }

        private void activateSpriteAnim(Animator spriteAnim)
        {
            // Don't set the same sprite
            if (currentEnabledCharacterAnim != null)
            {
                // The same animator again returns early so it is not retriggered.
                if (currentEnabledCharacterAnim.Equals(spriteAnim))
                    return;
                
                currentEnabledCharacterAnim.SetTrigger("Deactivate");
            }

            currentEnabledCharacterAnim = spriteAnim;
            currentEnabledCharacterAnim.SetTrigger("Activate");
        }

        private System.Collections.IEnumerator swappingRightCharacterNameText(TMP_Text text, string characterName)
        {
            // With the factor of 2 below, each half of the swap lasts characterNameTextAnimTime /
            // 2; for example, 0.6 gives 0.3 seconds out and 0.3 seconds in.
            float timeMultiplier = (1 / characterNameTextAnimTime);
            Color currentTextCol = text.color;

            // Alpha is the square of this progress value, so starting from the square root of the
            // current alpha continues a fade that was stopped part way.
            float currentTime = Mathf.Sqrt(currentTextCol.a);

            while (true)
            {
                yield return new WaitForEndOfFrame();

                currentTime -= Time.deltaTime * timeMultiplier * 2;
                currentTime = Mathf.Clamp01(currentTime);

                currentTextCol = text.color;
                currentTextCol.a = currentTime * currentTime;
                text.color = currentTextCol;

                if (Mathf.Approximately(currentTime, 0))
                {
                    break;
                }
            }

            // The text changes only once the label is fully transparent.
            text.text = characterName;
            while (true)
            {
                yield return new WaitForEndOfFrame();

                currentTime += Time.deltaTime * timeMultiplier * 2;
                currentTime = Mathf.Clamp01(currentTime);

                currentTextCol = text.color;
                currentTextCol.a = currentTime * currentTime;
                text.color = currentTextCol;

                if (Mathf.Approximately(currentTime, 1))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Pairs a portrait image with the animator that activates and deactivates it; both are
        /// assigned in the inspector.
        /// </summary>
        [System.Serializable]
        private class TalkingCharacter
        {
            public Image CharacterImg;
            public Animator CharacterImgAnim;
        }

        public enum Side { NONE, RIGHT, LEFT}
    }

}
