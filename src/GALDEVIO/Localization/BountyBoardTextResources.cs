/*
 * Serializable set of fixed bounty-board label strings, with no logic.
 */
using System;

namespace GALDEVIO.Localization
{
    [Serializable]
    public class BountyBoardTextResources
    {
        public string WantedDeadOrAliveText;

        public string RewardText;
        public string TakeBountyText;
        public string ExitText;
    }
}
