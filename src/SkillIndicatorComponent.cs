/*
 * Keeps the row of skill cards in step with the player. Cards for unlearned skills are hidden at
 * start, a learned skill binds and reveals the card for its order, and a controller connection
 * change switches the key prompt on every card.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

public class SkillIndicatorComponent : UIComponentBase
{
    public SkillCardComponent[] SkillCards;

    public override void Start()
    {
        for (int i = 0; i < SkillCards.Length; i++)
        {
            // A card with no skill, or with a skill still at level 0, stays hidden until
            // OnSkillLearn activates it.
            if(SkillCards[i].SkillReference == null || SkillCards[i].SkillReference.CurrentLevel == 0)
            {
                SkillCards[i].gameObject.SetActive(false);
            }
        }

        base.Start();
    }

    public override void OnComponentEnable()
    {
        base.OnComponentEnable();
        Show();
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        this.Subscribe<SkillLearnedEvent>(OnSkillLearn, false);

        this.Subscribe<InputControllerConnectionChangesEvent>(OnConnectivityChange, false);
    }

    private void OnConnectivityChange(EventContextBase context)
    {
        InputControllerConnectionChangesContext inputContext = context as InputControllerConnectionChangesContext;

        for (int i = 0; i < SkillCards.Length; i++)
        {
            // Every card gets the same prompt mode, taken straight from the connection event.
            SkillCards[i].ChangeInput(inputContext.IsControllerConnected);
        }
    }

    private void OnSkillLearn(EventContextBase context)
    {
        SkillEventContext skillContext = context as SkillEventContext;

        SkillCardComponent card = null;
        // Skill order 1 to 4 picks cards 0 to 3. Any other order leaves card null, and the event
        // is ignored.
        switch (skillContext.Skill.Order)
        {
            case 1:
                card = SkillCards[0];
                break;
            case 2:
                card = SkillCards[1];
                break;
            case 3:
                card = SkillCards[2];
                break;
            case 4:
                card = SkillCards[3];
                break;
        }

        if (card == null)
        {
            return;
        }

        // Resetting the cooldown to 1 makes the card appear with an empty overlay before it is
        // activated.
        card.SetCooldown(1f);
        card.SkillReference = skillContext.Skill;

        card.gameObject.SetActive(true);

    }
}
