/*
 * Shared data and behaviour for a player action asset shown as a radial menu item: costs, damage,
 * sprites, a localization tag and a select callback. Each subclass supplies IsActive, which checks
 * resources, and the callback that turns a selection into a game event. IsAvailable asks the
 * owning behaviour's listeners for a bitmask of allowed actions and tests the bit for this asset's
 * actionType.
 */
using UnityEngine;
using static TurnBasedControlComponent;
using GALDEVIO.Localization;
using GALDEVIO.UI;

namespace GALDEVIO
{
    // this is a possible buttonUI command to be issued by player
    //  p -   the player uses an action property (e.g. a gun) of his to take action against an enemy
    public abstract class ActionBase : ScriptableObject, IRadialMenuItem
    {
        [SerializeField] string actionName;
        [SerializeField] private string tag;
        [SerializeField] private bool isAmmoRequested;
        [SerializeField] int bloodCost;
        [SerializeField] int damage;
        /// <summary>
        /// Action points spent on use, limited to 0–2 in the Inspector; 0 makes IsFreeAction true.
        /// </summary>
        [SerializeField] [Range(0,2)] int actionPointsCost;
        [SerializeField] Sprite activeSprite;
        [SerializeField] Sprite inactiveSprite;
        [SerializeField] protected ActionType actionType;
        [SerializeField] ButtonTips[] buttonTips;
        /// <summary>
        /// Not serialized, so it stays null until SetDescription is called at runtime, as
        /// ActionsController does from localized texts.
        /// </summary>
        string description;
        protected IOnSelectItemCallback currentSelectItemCallback;

        protected abstract IOnSelectItemCallback getOnSelectItemCallback();
        public abstract bool IsActive(MyBehaviour myBehaviour);

        public string GetName                   { get { return actionName; } }
        public string SetName                   { set { actionName = value; } }
        public string GetTag                    { get { return tag; } }
        protected string SetTag                 { set { tag = value; } }
        public string GetDescription            { get { return description; } }
        public bool IsFreeAction                { get { return actionPointsCost == 0; } }
        public bool IsAmmoRequested             { get { return isAmmoRequested; } }
        public int GetBloodCost                 { get { return bloodCost; } }
        public int GetActionPointsCost          { get { return actionPointsCost; } }
        public Sprite GetActiveSprite           { get { return activeSprite; } }
        public Sprite GetInactiveSprite         { get { return inactiveSprite; } }
        public IOnSelectItemCallback GetOnSelectItemCallback    { get { return currentSelectItemCallback; } }
        public ActionType GetActionType         { get{ return actionType; } }
        public ButtonTips[] GetButtonTips       { get{ return buttonTips; } }
        public Sprite SetActiveSprite           { set{ activeSprite = value; } }
        public Sprite SetInactiveSprite         { set{ inactiveSprite = value; } }

        public virtual int GetDamage (PlayerActor actor)
        {
            return damage;
        }

        public void SetDescription(string description)
        {
            this.description = description;
        }

        /// <summary>
        /// Builds the select callback once each time Unity enables the asset, so
        /// GetOnSelectItemCallback returns that same instance rather than a new one per call.
        /// </summary>
        private void OnEnable()
        {
                currentSelectItemCallback = getOnSelectItemCallback();
        }

        public bool IsAvailable(MyBehaviour myBehaviour)
        {
            AllowedActionsRequestEventContext requestGetActionsEvent = new AllowedActionsRequestEventContext(myBehaviour);
            myBehaviour.Notify<AllowedActionsRequestEvent>(requestGetActionsEvent);

            // actionType is read as a single-bit flag, and log2 turns it into a bit index: for
            // actionType 8, log2 is 3, so the mask is shifted right by 3 and bit 0 decides
            // availability.
            return ((requestGetActionsEvent.ActionMask >> (int)(Mathf.Log((int)actionType, 2))) & 1) > 0;
        }    
    }
}
