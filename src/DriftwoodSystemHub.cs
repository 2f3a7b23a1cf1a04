/*
 * Tracks quest progress within one chapter as an inquiry stage and picks the quest-tip sprite to
 * show: the stage's entry in that chapter's tip list, or a leave prompt matching the input device
 * once every tip is passed. Accepting a notice advances the stage by one, and a finished dialogue
 * can raise it. Every change made through InquiryStage sends ChangeQuestTipEvent, and children
 * receive the relayed notices, dialogue ends and controller changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;

[System.Obsolete]
public class DriftwoodSystemHub : SystemHubBase
{
    [System.Serializable]
    public class QuestTips
    {
        public List<Sprite> tips;
    }
    //Driftwood Notice
    public int CurrentChapter;
    public string NextLevel;
    public List<QuestTips> ChapterTips = new List<QuestTips>();

    public int inquiryStage;
    /// <summary>
    /// Setting this always announces a tip: with three tips in the current chapter, value 1 shows
    /// tips[1], while 3 or more shows the keyboard or controller leave sprite. CurrentChapter must
    /// index ChapterTips.
    /// </summary>
    public int InquiryStage
    {
        get
        {
            return inquiryStage;
        }
        set
        {
            inquiryStage = value;
            if (inquiryStage >= ChapterTips[CurrentChapter].tips.Count)
            {
                Sprite playerKeys = IsControllerConnected ? LeaveSpriteController : LeaveSpriteKeyboard;
                Notify<ChangeQuestTipEvent>(new ChangeQuestTipEventContext(this, playerKeys));
            }
            else
            {
                Notify<ChangeQuestTipEvent>(new ChangeQuestTipEventContext(this, ChapterTips[CurrentChapter].tips[inquiryStage]));
            }
        }
    }    
    
    //Controller connection
    public Sprite LeaveSpriteKeyboard;
    public Sprite LeaveSpriteController;
    bool IsControllerConnected;

    public override void Start()
    {
        base.Start();
        // Assigns the field rather than the property, so no tip is sent at start.
        inquiryStage = 0;        
        Notify<ToggleFightingEvent>(new ToggleEventContext(this, false));
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<NoticeAcceptedEvent>(OnNoticeAccept);
        Subscribe<InputControllerConnectionChangesEvent>(OnControllerConectivityChange);
        Subscribe<DialogueEndsEvent>(OnDialogueEnd);
        Subscribe<RequestQuestTipEvent>(OnQuestTipRequest);
        Subscribe<InputNextLevelEvent>(OnNextLevel);
        ForwardEventToChildren<InputInteractEvent>();
        ForwardEventToChildren<BountyBoardCloseEvent>();
        ForwardEvent<BountyBoardOpenEvent>(this);
        ForwardEvent<DialogueStartEvent>(this);
        ForwardEvent<RegisterInteractableEvent>(this);
        ForwardEvent<InteractInfoQueryEvent>(this);
        ForwardEvent<UnregisterInteractableEvent>(this);
        ForwardEvent<SwitchFlippedEvent>(this);
    }

    private void OnNextLevel(EventContextBase context)
    {
        // Reacts only after every tip of the chapter is passed, then sends a UI toggle with the
        // value false.
        if (InquiryStage >= ChapterTips[CurrentChapter].tips.Count)
        {
            Notify<ToggleUIComponentEvent>(new ToggleEventContext(this, false, 3));
        }
    }

    /// <summary>
    /// Re-sends the tip for the current stage without changing it, using the same choice as the
    /// InquiryStage setter.
    /// </summary>
    private void OnQuestTipRequest(EventContextBase context)
    {
        if (inquiryStage >= ChapterTips[CurrentChapter].tips.Count)
        {
            Sprite playerKeys = IsControllerConnected ? LeaveSpriteController : LeaveSpriteKeyboard;
            Notify<ChangeQuestTipEvent>(new ChangeQuestTipEventContext(this, playerKeys));
        }
        else
        {
            Notify<ChangeQuestTipEvent>(new ChangeQuestTipEventContext(this, ChapterTips[CurrentChapter].tips[inquiryStage]));
        }
    }

    private void OnDialogueEnd(EventContextBase context)
    {
        DialogueEndsEventContext dialogueEndsEvent = context as DialogueEndsEventContext;
        // The stage only moves forward: at stage 2 an advancement of 1 leaves it unchanged, while
        // 4 sets it to 4 and sends a new tip.
        if (dialogueEndsEvent.StageAdvancement > InquiryStage)
        {
            InquiryStage = dialogueEndsEvent.StageAdvancement;
        }
        NotifyChildren<DialogueEndsEvent>(context);
    }

    private void OnControllerConectivityChange(EventContextBase context)
    {
        InputControllerConnectionChangesContext inputEvent = context as InputControllerConnectionChangesContext;
        // Cached so that later tip choices pick the controller or keyboard leave sprite.
        IsControllerConnected = inputEvent.IsControllerConnected;        
        NotifyChildren<InputControllerConnectionChangesEvent>(context);
    }

    private void OnNoticeAccept(EventContextBase context)
    {
        InquiryStage++;
        NotifyChildren<NoticeAcceptedEvent>(new NoticeAcceptedEventContext(this, CurrentChapter, inquiryStage));
    }
}
