using UnityEngine;
using GALDEVIO.UI;

namespace GALDEVIO
{
    [CreateAssetMenu(fileName = "EmptyAction", menuName = "Actions/MoveAction")]
    public class MoveAction : ActionBase
    {
        /// <summary>
        /// this query exist for optional check resource availibility for a PlayerActor action (e.g. PlayerActor.AmmoInStock == N>0)
        /// </summary>
        /// <returns></returns>
        public override bool IsActive(MyBehaviour myBehaviour)
        {
            return true;
        }

        protected override IOnSelectItemCallback getOnSelectItemCallback()
        {
            return new OnMoveSelectItemCallback();
        }
    }
}
