/*
 * Serializable label and description strings for the dead and alive choice.
 */
using System;

namespace GALDEVIO.Localization
{
	[Serializable]
	public class DeadOrAliveTextResources
	{
		public string DecideText;
		public string AliveText;
		public string AliveDescription;
		public string DeadText;
		public string DeadDescription;
	}
}
