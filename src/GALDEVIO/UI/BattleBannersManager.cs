/*
 * Shows battle banners in response to events: the gunfight title on entering battle, a banner with
 * the enemy's action name when one starts, and turn banners when the arena GUI state changes.
 * lastActorCoin remembers whose turn banner was shown last, so each banner appears once per change
 * of side rather than on every state change within a turn.
 */
using TMPro;
using UnityEngine;

namespace GALDEVIO.UI
{
    public class BattleBannersManager: MyBehaviour
    {
        [SerializeField]
        private GunfightTitleController gunfightBanner;

        [SerializeField]
        private TMP_Text enemyActionText;

        [Header("Banners")]
        [SerializeField]
        private Banners.BannerController enemyActionBanner;

        [SerializeField]
        private Banners.BannerController yourTurnBanner;

        [SerializeField]
        private Banners.BannerController enemyTurnBanner;

        /// <summary>
        /// Serialized, so its starting value comes from the inspector; only EnemyTurn and
        /// NoActionSelected are written to it.
        /// </summary>
        [SerializeField]
        private BattleArenaInputController.BattleArenaGUIState lastActorCoin;

        protected override void SubscribeForEvents()
        {
            Subscribe<BattleEnteredEvent>(onGunfightEnable);
            Subscribe<BattleArenaStateChangeEvent>(onBattleArenaStateChanged);
            Subscribe<EnemyActionInitializedEvent>(onEnemyAction);

        }

        private void onEnemyAction(EventContextBase context)
        {
            enemyActionText.text = (context as EnemyActionEventContext).ActionName;
            enemyActionBanner.EnableBanner();
        }

        private void onBattleArenaStateChanged(EventContextBase context)
        {
            var ctx = context as BattleArenaStateChangeEventContext;

            // The enemy banner shows when the state becomes EnemyTurn and the last banner was not
            // the enemy's.
            if(
                ctx.Current == BattleArenaInputController.BattleArenaGUIState.EnemyTurn &&
                lastActorCoin != BattleArenaInputController.BattleArenaGUIState.EnemyTurn
            )
            {
                enemyTurnBanner.EnableBanner();
                lastActorCoin = BattleArenaInputController.BattleArenaGUIState.EnemyTurn;
            }
            else if(
                ctx.Current > BattleArenaInputController.BattleArenaGUIState.NoActionSelected &&
                lastActorCoin != BattleArenaInputController.BattleArenaGUIState.NoActionSelected &&
                ctx.Current < BattleArenaInputController.BattleArenaGUIState.StartBattle
            )
            {
                // States strictly between NoActionSelected and StartBattle in enum order count as
                // the player's turn; the player banner shows when such a state arrives and the
                // last recorded side was not the player's, with NoActionSelected standing for the
                // player here.
                yourTurnBanner.EnableBanner();
                lastActorCoin = BattleArenaInputController.BattleArenaGUIState.NoActionSelected;
            }
        }
        
        private void onGunfightEnable(EventContextBase context)
        {
            gunfightBanner.EnableBanner();
        }
    }
}
