/*
 * Action asset for interacting with a battle-arena object. It is always active, and its name, tag
 * and active sprite are copied from the object it is set up for.
 */
using UnityEngine;
using GALDEVIO.UI;
using GALDEVIO.Localization;

namespace GALDEVIO
{
    [CreateAssetMenu(fileName = "EmptyAction", menuName = "Actions/InteractObjectAction")]
    public class InteractObjectAction : ActionBase
    {
        public InteractObjectAction() 
        {
        }

        /// <summary>
        /// Leaves the inactive sprite, costs and damage as configured on the asset; the copied tag
        /// is what GetTag returns for tag-based localization lookups.
        /// </summary>
        public void SetupInteractObject(BattleArenaInteractableObject obj)
        {
            SetName             = obj.TemporaryName;
            SetTag              = obj.LocalizationTag;
            SetActiveSprite     = obj.RadialMenuSprite;
        }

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
            return new OnInteractObjectItemCallback();
        }
    }
}
