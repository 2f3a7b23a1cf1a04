/*
 * Holds the shared yes and no labels and a set of tag-keyed confirmation messages. The lookup
 * returns the first message whose tag matches exactly, or null.
 */
using System;
using System.Linq;

namespace GALDEVIO.Localization
{
	[Serializable]
	public class ConfirmationMessageTextResources
	{
		public string YesText;
		public string NoText;
		public ConfirmationMessage[] Messages;

		public ConfirmationMessage GetMessageByTag(string tag)
		{
			return Messages.FirstOrDefault(m => m.TAG.Equals(tag));
		}

		[Serializable]
		public class ConfirmationMessage
		{
			public string TAG;
			public string MainQuestionText;
			public string SubquestionText;
		}
	}
}
