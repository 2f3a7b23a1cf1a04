/*
 * Drives stick or keyboard focus over a grid of gun slots. When GunSelectScreenController enables
 * the screen, it fetches the equipped primary weapon and the weapon list through events,
 * initialises every SelectableGun and focuses the slot that holds the primary weapon. Horizontal
 * and vertical input from the same controller then move a (column, row) position through gunsRows,
 * skipping slots that aren't focusable. Each focus change raises OnGunFocused with the new weapon.
 * After each move a coroutine blocks all directional input for a short time, so a held stick steps
 * once per interval.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Linq;
using System;

namespace GALDEVIO.UI.PreLevel.GunSelect
{
    public class GunsSelectionController : MonoBehaviour
    {
        [SerializeField] private GunsNavigation[] gunsRows;

        public System.Action<WeaponBase> OnGunFocused;

        [Serializable]
        private class GunsNavigation
        {
            public SelectableGun[] RowSelectableGuns;

            /// <summary>
            /// The gun FirstOrDefault finds is turned into a bool by Unity's object existence
            /// check, so this is true when at least one gun in the row is focusable.
            /// </summary>
            public bool ContainsSelectable() { return RowSelectableGuns.FirstOrDefault(g => g.IsFocusable); }

            /// <summary>
            /// Steps forward from fromID with wraparound until it reaches a focusable gun. With
            /// four guns, fromID 3 moves to 0. If fromID is the row's only focusable gun, the
            /// search comes back to it. When the row has no focusable gun it returns -1 without
            /// looping.
            /// </summary>
            public int GetNextSelectableID(int fromID)
            {
                if (ContainsSelectable())
                {
                    do
                    {
                        fromID = (fromID + 1) % RowSelectableGuns.Length;
                    } while (!RowSelectableGuns[fromID].IsFocusable);

                    return fromID;
                }
                else
                {
                    return -1;
                }
            }

            public int GetPreviousSelectableID(int fromID)
            {
                if (ContainsSelectable())
                {
                    do
                    {
                        // Length is added before subtracting because C# % keeps the sign of the
                        // dividend: (0 - 1) % 4 is -1, while (0 + 4 - 1) % 4 is 3.
                        fromID = (fromID + RowSelectableGuns.Length - 1) % RowSelectableGuns.Length;
                    } while (!RowSelectableGuns[fromID].IsFocusable);

                    return fromID;
                }
                else
                {
                    return -1;
                }
            }
        }

        private GunSelectScreenController gunSelectScreenController;

        /// <summary>
        /// HorizontalBlock sets this for 0.2 s after any move. Both the horizontal and the vertical
        /// handler check it.
        /// </summary>
        private bool InputHorizontalBlocker;

        private SelectableGun currentSelectedGun;
        /// <summary>
        /// x is the column within a row and y is the index into gunsRows.
        /// </summary>
        private Vector2Int currentGunID;
        private SelectableGun[] selectableGuns;

        private void Awake()
        {
            gunSelectScreenController = gameObject.GetComponent<GunSelectScreenController>();

            selectableGuns = gameObject.GetComponentsInChildren<SelectableGun>();
        }

        private void Start()
        {
            gunSelectScreenController.OnScreenEnabled += onScreenEnabled;

            gunSelectScreenController.OnHorizontalInput += onHorizontalInput;
            gunSelectScreenController.OnVerticalInput += onVerticalInput;
        }

        /// <summary>
        /// Fills a RequestUnlockablesEventContext through the screen controller's notification.
        /// Each slot then picks its weapon from that list and switches between its active and
        /// inactive image.
        /// </summary>
        private void initGuns()
        {
            RequestUnlockablesEventContext context = new RequestUnlockablesEventContext(gunSelectScreenController);
            gunSelectScreenController.Notify<RequestUnlockablesEvent>(context);

            for (int i = 0; i < selectableGuns.Length; i++)
                selectableGuns[i].Init(context.AllWeapons);
        }

        private void onScreenEnabled()
        {
            WeaponInfoRequestEventContext weaponInfo = new WeaponInfoRequestEventContext(gunSelectScreenController);
            gunSelectScreenController.Notify<WeaponInfoRequestEvent>(weaponInfo);

            InputHorizontalBlocker = false;

            initGuns();

            // initGuns has to run before this match, because GetWeapon stays unset until a slot is
            // initialised.
            SelectableGun chosenWeapon = selectableGuns.FirstOrDefault(g => g.GetWeapon.Tag.Equals(weaponInfo.Primary.Weapon.Tag));

            // If no slot holds the primary weapon, nothing is focused and no position is stored.
            if (chosenWeapon == null)
            {
                Debug.LogWarning("Somethings wrong!");
                return;
            }

            currentSelectedGun = chosenWeapon;
            currentGunID = getGunID(chosenWeapon.GetWeapon);

            currentSelectedGun.SetGunFocus(true);

            if (OnGunFocused != null)
                OnGunFocused(currentSelectedGun.GetWeapon);
        }

        /// <summary>
        /// Scans the grid row by row and returns (column, row). It falls back to (0, 0) when no row
        /// holds the weapon.
        /// </summary>
        private Vector2Int getGunID(WeaponBase gun)
        {
            for (int i = 0; i < gunsRows.Length; i++)
            {
                for (int j = 0; j < gunsRows[i].RowSelectableGuns.Length; j++)
                {
                    if (gunsRows[i].RowSelectableGuns[j].GetWeapon.Equals(gun))
                        return new Vector2Int(j, i);
                }
            }

            return Vector2Int.zero;
        }

        private void onVerticalInput(float value)
        {
            if (InputHorizontalBlocker)
                return;

            int activeGunsRows = gunsRows.Length;

            int beginGunID = currentGunID.y;
            bool changed = false;

            // 0.4 is the dead zone. Below -0.4 moves to the previous row and above 0.4 to the
            // next. Both skip rows with no focusable gun and wrap, so with three rows, previous
            // from row 0 gives (0 + 3 - 1) % 3 = 2.
            if (value < -0.4f)
            {
                currentGunID.y = getPreviousVerticalSelectableID(currentGunID.y);
                changed = true;
            }
            else if (value > 0.4f)
            {
                currentGunID.y = getNextVerticalSelectableID(currentGunID.y);
                changed = true;
            }

            // After a row change the old column may hold a gun that isn't focusable, so it moves
            // on to the next focusable gun in the new row. If the new row is shorter than the old
            // column index, the column is first clamped to the row's last gun.
            currentGunID.x = Mathf.Min(currentGunID.x, gunsRows[currentGunID.y].RowSelectableGuns.Length - 1);
            currentGunID.x = gunsRows[currentGunID.y].RowSelectableGuns[currentGunID.x].IsFocusable ? currentGunID.x : gunsRows[currentGunID.y].GetNextSelectableID(currentGunID.x);

            // The block starts whenever the input passed the dead zone, even if wrapping landed on
            // the same row. Focus only moves when the row index actually changed.
            if (changed)
            {
                StartCoroutine(HorizontalBlock());

                if (currentGunID.y != beginGunID)
                    updateFocus();
            }
        }

        private void onHorizontalInput(float value)
        {
            if (InputHorizontalBlocker)
                return;

            int activeGunsInRow = gunsRows[currentGunID.y].RowSelectableGuns.Length;

            int beginGunID = currentGunID.x;
            bool changed = false;

            if (value < -0.4f)
            {
                // Movement stays within the current row, using the row's own wraparound search for
                // a focusable gun.
                currentGunID.x = gunsRows[currentGunID.y].GetPreviousSelectableID(currentGunID.x);
                changed = true;
            }
            else if (value > 0.4f)
            {
                currentGunID.x = gunsRows[currentGunID.y].GetNextSelectableID(currentGunID.x);
                changed = true;
            }

            if (changed)
            {
                StartCoroutine(HorizontalBlock());

                if (currentGunID.x != beginGunID)
                    updateFocus();
            }
        }

        /// <summary>
        /// Finds the slot by tag, case-insensitively, and does nothing if that gun isn't focusable.
        /// It then locates the slot in the grid by reference, so later navigation continues from
        /// the chosen gun.
        /// </summary>
        public void SelectGun(string tag)
        {
            for (int i = 0; i < selectableGuns.Length; i++)
            {
                if (selectableGuns[i].UsesGunWithTag(tag))
                {
                    if (!selectableGuns[i].IsFocusable)
                        return;

                    for (int j = 0; j < gunsRows.Length; j++)
                    {
                        for (int k = 0; k < gunsRows[j].RowSelectableGuns.Length; k++)
                        {
                            if (selectableGuns[i] == gunsRows[j].RowSelectableGuns[k])
                            {
                                currentGunID.y = j;
                                currentGunID.x = k;

                                updateFocus();
                                return;
                            }
                        }
                    }


                }
            }
        }

        /// <summary>
        /// Wraps forward through the rows until one contains a focusable gun. If only the starting
        /// row qualifies, the search returns to it.
        /// </summary>
        private int getNextVerticalSelectableID(int fromVerticalID)
        {
            do
            {
                fromVerticalID = (fromVerticalID + 1) % gunsRows.Length;

            } while (!gunsRows[fromVerticalID].ContainsSelectable());

            return fromVerticalID;
        }

        private int getPreviousVerticalSelectableID(int fromVerticalID)
        {
            do
            {
                fromVerticalID = (fromVerticalID + gunsRows.Length - 1) % gunsRows.Length;

            } while (!gunsRows[fromVerticalID].ContainsSelectable());

            return fromVerticalID;
        }

        /// <summary>
        /// Depends on currentSelectedGun having been set by onScreenEnabled. The old slot is sent
        /// its unfocus trigger before the new slot gets focus.
        /// </summary>
        private void updateFocus()
        {
            print(currentGunID);

            currentSelectedGun.SetGunFocus(false);
            currentSelectedGun = gunsRows[currentGunID.y].RowSelectableGuns[currentGunID.x];
            currentSelectedGun.SetGunFocus(true);

            if (OnGunFocused != null)
                OnGunFocused(currentSelectedGun.GetWeapon);
        }

        public SelectableGun GetGunWithTag(string tag)
        {
            for (int i = 0; i < selectableGuns.Length; i++)
            {
                if (selectableGuns[i].UsesGunWithTag(tag))
                    return selectableGuns[i];
            }

            return null;
        }

        /// <summary>
        /// WaitForSeconds counts scaled game time, so the 0.2 s block follows Time.timeScale.
        /// </summary>
        private IEnumerator HorizontalBlock()
        {
            InputHorizontalBlocker = true;

            yield return new WaitForSeconds(0.2f);

            InputHorizontalBlocker = false;
        }
    }
}
