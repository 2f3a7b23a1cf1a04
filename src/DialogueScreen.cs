/*
 * Shows a two-portrait dialogue overlay and animates it in and out. Enabling the screen slides the
 * first portrait in from the left and the second in from the right while the background darkens.
 * Only after that does it listen for continue input and show the keyboard or Xbox prompt icons,
 * chosen from the last controller connection event. An interrupt saves the current dialogue and
 * line counter, and a resume restores the dialogue, hides both line images and refreshes the
 * prompts. EaseOut reverses the slide, fades the background, raises DialogueEndsEvent, snaps the
 * portraits back to their rest positions and deactivates the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DialogueScreen : ScreenBase
{
    public Image FirstCharacterPortrait;

    public Image SecondCharacterPortrait;

    public Image FirstDialogueLine;

    public Image FirstDialogueKeyboard;

    public Image FirstDialogueXbox;

    public Image SecondDialogueLine;

    public Image SecondDialogueKeyboard;

    public Image SecondDialogueXbox;

    public Image BackgroundImage;

    /// <summary>
    /// Assigned by other code; it is saved on interrupt and sent in the DialogueEndsEvent context.
    /// </summary>
    [HideInInspector] public DialogueSystemHub CurrentDialogue;

    /// <summary>
    /// Number of easing steps, each followed by a 0.02 s wait, so the default of 50 gives about one
    /// second of animation.
    /// </summary>
    public int EasingEffectFrameCount = 50;

    /// <summary>
    /// Changes only through InputControllerConnectionChangesEvent, so it stays false until the
    /// first such event arrives.
    /// </summary>
    private bool IsControllerConnected;

    /// <summary>
    /// Incremented once per continue input while subscribed, and saved by OnInterupt.
    /// </summary>
    private int LineCounter;

    /// <summary>
    /// Horizontal distance in camera pixels that each portrait travels off screen, recomputed by
    /// SetTransitionParameters.
    /// </summary>
    private float FirstPortraitWidth;

    private float SecondPortraitWidth;

    /// <summary>
    /// Rest X positions of the portraits, read before any easing offset is applied.
    /// </summary>
    private float FirstPortraitBaseX;

    private float SecondPortraitBaseX;

    private DialogueSystemHub InteruptedDialogue;

    private int InteruptedLineCounter;

    public override void Start()
    {
        // The screen stays hidden until OnScreenEnable activates it again.
        gameObject.SetActive(false);
    }

    public override void OnScreenEnable()
    {
        base.OnScreenEnable();
        // Called after the base has activated the object, because Unity cannot start a coroutine
        // on an inactive GameObject.
        OnDialogueStart();
    }

    public override void OnScreenDisable()
    {
    }

    public override bool OnInterupt()
    {
        // Returns true, unlike the base default of false, after saving the dialogue and its line
        // position.
        InteruptedDialogue = CurrentDialogue;
        InteruptedLineCounter = LineCounter;
        return true;
    }

    public override void OnResume()
    {
        base.OnResume();
        CurrentDialogue = InteruptedDialogue;

        // Both line images are hidden here because SetDialogueLine only toggles the prompt icons.
        FirstDialogueLine.gameObject.SetActive(false);
        SecondDialogueLine.gameObject.SetActive(false);
        SetDialogueLine();
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<InputControllerConnectionChangesEvent>(OnControllerChange);
    }

    private void OnControllerChange(EventContextBase context)
    {
        InputControllerConnectionChangesContext _context = context as InputControllerConnectionChangesContext;
        IsControllerConnected = _context.IsControllerConnected;
    }

    private void OnNextDialogueLine(EventContextBase context)
    {
        LineCounter++;
    }

    /// <summary>
    /// For each side, shows exactly one prompt, the Xbox icon when a controller is connected and
    /// the keyboard icon otherwise.
    /// </summary>
    public void SetDialogueLine()
    {
        FirstDialogueKeyboard.gameObject.SetActive(!IsControllerConnected);
        SecondDialogueKeyboard.gameObject.SetActive(!IsControllerConnected);
        FirstDialogueXbox.gameObject.SetActive(IsControllerConnected);
        SecondDialogueXbox.gameObject.SetActive(IsControllerConnected);
    }

    public void OnDialogueStart()
    {
        StartCoroutine(EaseIn());
    }

    public void SetTransitionParameters()
    {
        Camera mainCamera = Camera.main;

        RectTransform firstPortraitRect = (RectTransform)FirstCharacterPortrait.transform;
        // For example, anchorMax.x of 0.3 on a 1920 px camera gives 576, which is the width from
        // the left edge to the portrait's right anchor.
        FirstPortraitWidth = firstPortraitRect.anchorMax.x * mainCamera.pixelWidth;

        RectTransform secondPortraitRect = (RectTransform)SecondCharacterPortrait.transform;
        // The width from the second portrait's left anchor to the right edge, for example (1 -
        // 0.7) * 1920 = 576.
        SecondPortraitWidth = mainCamera.pixelWidth - secondPortraitRect.anchorMin.x * mainCamera.pixelWidth;

        // Must run while the portraits sit at rest, because SetEaseInStartingPositions offsets
        // them from these values.
        FirstPortraitBaseX = FirstCharacterPortrait.transform.localPosition.x;
        SecondPortraitBaseX = SecondCharacterPortrait.transform.localPosition.x;
    }

    public void SetEaseInStartingPositions()
    {
        Vector3 pos = FirstCharacterPortrait.transform.localPosition;
        // Pushes the first portrait left and the second right by their widths, so that N steps of
        // width/N bring each one back to rest.
        FirstCharacterPortrait.transform.localPosition = new Vector3(FirstPortraitBaseX - FirstPortraitWidth, pos.y, pos.z);

        pos = SecondCharacterPortrait.transform.localPosition;
        SecondCharacterPortrait.transform.localPosition = new Vector3(SecondPortraitBaseX + SecondPortraitWidth, pos.y, pos.z);
    }

    public IEnumerator EaseIn()
    {
        SetTransitionParameters();
        SetEaseInStartingPositions();
        BackgroundImage.color = new Color(0f, 0f, 0f, 0f);
        // The loop sets alpha to i * 0.5/N, so with N = 50 the last step reaches 49 * 0.01 = 0.49.
        float deltaAlpha = 0.5f / EasingEffectFrameCount;
        float deltaX1 = FirstPortraitWidth / EasingEffectFrameCount;
        float deltaX2 = SecondPortraitWidth / EasingEffectFrameCount;
        for (int i = 0; i < EasingEffectFrameCount; i++)
        {
            Vector3 pos = FirstCharacterPortrait.transform.localPosition;
            FirstCharacterPortrait.transform.localPosition = new Vector3(pos.x + deltaX1, pos.y);

            pos = SecondCharacterPortrait.transform.localPosition;
            SecondCharacterPortrait.transform.localPosition = new Vector3(pos.x - deltaX2, pos.y);

            BackgroundImage.color = new Color(0f, 0f, 0f, i * deltaAlpha);

            yield return new WaitForSeconds(0.02f);
        }

        // Subscribing only after the slide means that continue presses during the animation do not
        // advance LineCounter.
        Subscribe<InputJumpOrContinueEvent>(OnNextDialogueLine);
        SetDialogueLine();
    }

    IEnumerator EaseOut()
    {
        // Unsubscribes first, so input during the fade-out no longer counts lines.
        Unsubscribe<InputJumpOrContinueEvent>(OnNextDialogueLine);
        SetTransitionParameters();

        FirstDialogueLine.gameObject.SetActive(false);
        SecondDialogueLine.gameObject.SetActive(false);

        float deltaAlpha = 0.5f / EasingEffectFrameCount;
        float delatX1 = FirstPortraitWidth / EasingEffectFrameCount;
        float deltaX2 = SecondPortraitWidth / EasingEffectFrameCount;
        Vector3 pos;
        for (int i = 0; i < EasingEffectFrameCount; i++)
        {
            pos = FirstCharacterPortrait.transform.localPosition;
            FirstCharacterPortrait.transform.localPosition = new Vector3(pos.x - delatX1, pos.y);

            pos = SecondCharacterPortrait.transform.localPosition;
            SecondCharacterPortrait.transform.localPosition = new Vector3(pos.x + deltaX2, pos.y);
            // Alpha falls from N * delta = 0.5 at i = 0 to 0.01 at i = 49.
            BackgroundImage.color = new Color(0f, 0f, 0f, (EasingEffectFrameCount - i) * deltaAlpha);


            yield return new WaitForSeconds(0.02f);
        }

        // Listeners are notified before CurrentDialogue is cleared, so they still receive the
        // finished dialogue.
        Notify<DialogueEndsEvent>(new DialogueEndsEventContext(this, CurrentDialogue));
        
        pos = FirstCharacterPortrait.transform.localPosition;
        // Both portraits snap to their stored rest X, so the next EaseIn starts from exact base
        // positions.
        FirstCharacterPortrait.transform.localPosition = new Vector3(FirstPortraitBaseX, pos.y);

        pos = SecondCharacterPortrait.transform.localPosition;
        SecondCharacterPortrait.transform.localPosition = new Vector3(SecondPortraitBaseX, pos.y);

        CurrentDialogue = null;
        gameObject.SetActive(false);
    }
}
