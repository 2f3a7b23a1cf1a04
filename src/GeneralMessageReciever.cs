/*
 * Turns general message events into sequencer signals. Each incoming message is compared, ignoring
 * case, with every mapping, and each match broadcasts a SequencerSignalEvent with this component
 * as its source, which AnimationSequencer instances pick up.
 */
using UnityEngine;
using Spine.Unity;
using System.Collections.Generic;
using Spine;

public class GeneralMessageReciever : MyBehaviour
{
    [System.Serializable]
    public class MessageSignalMapping
    {
        public string Message;
        public int Signal;

		public override string ToString()
		{
            // Returns "Empty" for a null or empty message and otherwise a form such as "Open - 3".
            if (Message == string.Empty || Message == null)
                return "Empty";
            return Message + " - " + Signal;
		}
	}

    public List<MessageSignalMapping>      Signals = new List<MessageSignalMapping>();

    protected override void SubscribeForEvents()
	{
        base.SubscribeForEvents();
        Subscribe<GeneralMessageEvent>(OnGeneralMessage);
	}

	private void OnGeneralMessage(EventContextBase context)
	{
        var msgContext = context as GeneralMessageEventContext;
        for(int i = 0; i < Signals.Count; ++i)
        {
            // Every matching mapping sends its signal, so one message can produce several signals.
            if(string.Compare(Signals[i].Message, msgContext.Message, true) == 0)
            {
                Notify<SequencerSignalEvent>(new SequencerSignalEventContext(this, Signals[i].Signal));
            }
        }
	}
}
