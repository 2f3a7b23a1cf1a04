/*
 * Bloodsuck action asset that is active in every state and raises its event through
 * OnBloodsuckSelectItemCallback when chosen.
 */
using UnityEngine;
using GALDEVIO.UI;

namespace GALDEVIO
{
    [CreateAssetMenu(fileName = "EmptyAction", menuName = "Actions/Bloodsuck")]
    public class BloodsuckAction : ActionBase
    {
        public override bool IsActive(MyBehaviour myBehaviour)
        {
            return true;
        }

        protected override IOnSelectItemCallback getOnSelectItemCallback()
        {
            return new OnBloodsuckSelectItemCallback();
        }
    }
}
