/*
 * Shows the current quest tip image and replaces its sprite whenever a ChangeQuestTipEvent
 * arrives. Each time it is shown, it asks for the current tip.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestTipComponent : UIComponentBase {
    public Image QuestTipImage;

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<ChangeQuestTipEvent>(OnQuestTipChange);
    }

    private void OnQuestTipChange(EventContextBase context)
    {
        var realContext = (ChangeQuestTipEventContext)context;
        QuestTipImage.sprite = realContext.ImageToChange;
    }

    public override void OnComponentEnable()
    {
        base.OnComponentEnable();
        
        gameObject.SetActive(true);
        this.Show();
    }


    /// <summary>
    /// Show and Hide both do nothing unless ComponentEnabled is true. Show sends the tip request
    /// before it reveals the image.
    /// </summary>
    public override void Show()
    {
        if(ComponentEnabled)
        {
            Notify<RequestQuestTipEvent>(new EventContextBase(this));
            QuestTipImage.gameObject.SetActive(true);
        }
    }

    public override void Hide()
    {
        if(ComponentEnabled)
            QuestTipImage.gameObject.SetActive(false);
    }
}
