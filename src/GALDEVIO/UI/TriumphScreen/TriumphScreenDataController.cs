/*
 * Fills the Triumph screen's score table from ScoreManager.Instance each time the screen
 * controller raises its enable event. Each of seven rows gets a count from the current score
 * balance and a score with a sign chosen from that row's per-arena value, and a total line gets
 * the signed total. All text references come from the inspector through TextsPair fields, and the
 * subscription in Start relies on the TriumphScreenController found in Awake on the same object.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

namespace GALDEVIO.UI.TriumphScreen
{    
    /// <summary>
    /// Controller that applies data referencings to game objects.
    /// (This prevents having the reference system in the game controller object).
    /// </summary>
    public class TriumphScreenDataController : MonoBehaviour
    {
        /// <summary>
        /// UI Texts for score data.
        /// </summary>
        [System.Serializable]
        private class TextsPair
        {
            /// <summary>
            /// Shows the raw count for the row, such as damage dealt or turns taken.
            /// </summary>
            public TMP_Text CountText;
            /// <summary>
            /// Shows the row's score, prefixed by the rules in loadSummaryData.
            /// </summary>
            public TMP_Text ScoreText;
        }

        #region Victory Point Counters
        [SerializeField]
        private TextsPair pistolDamageTextPair = null;
        [SerializeField]
        private TextsPair meleeDamageTextPair = null;
        [SerializeField]
        private TextsPair explosiveDamageTextPair = null;
        [SerializeField]
        private TextsPair skillDamageTextPair = null;
        [SerializeField]
        private TextsPair bloodGainedTextPair = null;
        [SerializeField]
        private TextsPair healthLostTextPair = null;
        [SerializeField]
        private TextsPair turnsTakenTextPair = null;
        #endregion

        #region Total Victory Point Counters
        [SerializeField]
        private TMP_Text totalScoreAmmountText = null;
        #endregion

        private TableItemController[] tableItems;
        private TriumphScreenController screenController;

        private void Awake()
        {
            tableItems = gameObject.GetComponentsInChildren<TableItemController>();
            screenController = gameObject.GetComponent<TriumphScreenController>();
        }

        private void Start()
        {
            // Subscribing in Start, after every Awake has run, ensures screenController is set;
            // only enable is handled, so the text stays as written while the screen is hidden.
            screenController.OnScreenEnable += onScreenEnable;
        }

        private void onScreenEnable()
        {
            loadSummaryData();
        }

        /// <summary>
        /// Rewrites every text on each enable, so the table always reflects the balance at the
        /// moment the screen opens.
        /// </summary>
        private void loadSummaryData()
        {
            // pistol
            pistolDamageTextPair.CountText.text = ScoreManager.Instance.CurrentScoreBalance.PistolDamage.ToString();
            // The "+" prefix depends on the row's value for the current arena type, not on the
            // score: a value of 0 or more gives "+{0}", so a score of 40 shows "+40"; a negative
            // value gives "{0}", so -40 shows "-40".
            pistolDamageTextPair.ScoreText.text = string.Format(ScoreManager.Instance.PistolDamageValue.GetValue(ScoreManager.Instance.CurrentScoreBalance.ArenaType) >= 0 ? "+{0}" : "{0}", ScoreManager.Instance.PistolDamageScore);

            // melee
            meleeDamageTextPair.CountText.text = ScoreManager.Instance.CurrentScoreBalance.MeleeDamage.ToString();
            meleeDamageTextPair.ScoreText.text = string.Format(ScoreManager.Instance.MeleeDamageValue.GetValue(ScoreManager.Instance.CurrentScoreBalance.ArenaType) >= 0 ? "+{0}" : "{0}", ScoreManager.Instance.MeleeDamageScore);

            // explosive
            explosiveDamageTextPair.CountText.text = ScoreManager.Instance.CurrentScoreBalance.ExplosiveDamage.ToString();
            explosiveDamageTextPair.ScoreText.text = string.Format(ScoreManager.Instance.ExplosiveDamageValue.GetValue(ScoreManager.Instance.CurrentScoreBalance.ArenaType) >= 0 ? "+{0}" : "{0}", ScoreManager.Instance.ExplosiveDamageScore);

            // skill damage
            skillDamageTextPair.CountText.text = ScoreManager.Instance.CurrentScoreBalance.SkillDamage.ToString();
            skillDamageTextPair.ScoreText.text = string.Format(ScoreManager.Instance.SkillDamageValue.GetValue(ScoreManager.Instance.CurrentScoreBalance.ArenaType) >= 0 ? "+{0}" : "{0}", ScoreManager.Instance.SkillDamageScore);

            // blood gained
            bloodGainedTextPair.CountText.text = ScoreManager.Instance.CurrentScoreBalance.BloodGained.ToString();
            bloodGainedTextPair.ScoreText.text = string.Format(ScoreManager.Instance.BloodGainedValue.GetValue(ScoreManager.Instance.CurrentScoreBalance.ArenaType) >= 0 ? "+{0}" : "{0}", ScoreManager.Instance.BloodGainedScore);

            // health lost
            healthLostTextPair.CountText.text = ScoreManager.Instance.CurrentScoreBalance.HealthLost.ToString();
            healthLostTextPair.ScoreText.text = string.Format(ScoreManager.Instance.HealthLostValue.GetValue(ScoreManager.Instance.CurrentScoreBalance.ArenaType) >= 0 ? "+{0}" : "{0}", ScoreManager.Instance.HealthLostScore);

            // turns taken
            turnsTakenTextPair.CountText.text = ScoreManager.Instance.CurrentScoreBalance.TurnsTaken.ToString();
            turnsTakenTextPair.ScoreText.text = string.Format(ScoreManager.Instance.TurnsTakenValue.GetValue(ScoreManager.Instance.CurrentScoreBalance.ArenaType) >= 0 ? "+{0}" : "{0}", ScoreManager.Instance.TurnsTakenScore);

            // total score
            totalScoreAmmountText.text = string.Format(ScoreManager.Instance.TotalScore >= 0 ? "+{0}" : "{0}", ScoreManager.Instance.TotalScore);
        }
    }
}
