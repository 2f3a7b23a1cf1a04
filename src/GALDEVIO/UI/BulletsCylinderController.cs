/*
 * Drives a revolver-cylinder ammo display. Each chamber GameObject is shown while it holds a
 * round, and the cylinder transform rotates one chamber per shot or single reload. onAmmoChange
 * handles ammo change events in one of three ways: it rebuilds the BulletsInventory, shoots or
 * reloads round by round, or starts a timed turn-based reload. Shots and single reloads set the
 * target angle from the inventory's CurrentBulletID, and Update eases the z angle toward that
 * target each frame. The inventory and the rotation therefore have to change together.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GALDEVIO.UI
{
    public class BulletsCylinderController : MyBehaviour
    {
        [Header("Value Attributes")]
        [SerializeField, Range(0f, 1f)]
        private float rotationSmoothTime;

        [SerializeField, Range(0, 5)]
        private int reloadRotationsCount;

        [SerializeField, Range(500f, 2500f)]
        private float maxRotationVelocity;

        [Header("References")]
        [SerializeField]
        private Transform gunCylinderGOTran;

        [SerializeField]
        private GameObject[] bulletGOs;

        private Vector3 rotationStep;

        private Vector3 currentCylinderTargetRotation;

        private Vector3 currentCylinderRotation;

        private bool isReloading;

        private float refVel;

        private float tempTimer;

        private BulletsInventory bullets;

        public override void Awake()
        {
            base.Awake();

            if (gunCylinderGOTran != null)
            {
                // Degrees per chamber use integer division: six chambers give 60, seven give 51.
                rotationStep = new Vector3(0f, 0f, 360 / bulletGOs.Length);
                currentCylinderRotation = gunCylinderGOTran.rotation.eulerAngles;
            }
            else
            {
                rotationStep = Vector3.zero;
            }

            // Starts with every chamber loaded (zero spent) until SetupBullets supplies real
            // counts.
            bullets = new BulletsInventory(bulletGOs, 0);
        }

        protected override void SubscribeForEvents()
        {
            this.Subscribe<PlayerPrimaryWeaponAmmoChangesEvent>(onAmmoChange);
        }

        public void SetupBullets(int currentBulletsCount, int maxBulletsCount)
        {
            // The inventory's ID is the number of spent chambers, so 6 max and 4 current give ID
            // 2.
            bullets = new BulletsInventory(bulletGOs, maxBulletsCount - currentBulletsCount);

            // Sets the displayed angle directly (ID 2 with a 60-degree step gives z 120) and
            // leaves the target untouched.
            currentCylinderRotation = rotationStep * bullets.CurrentBulletID;
        }

        private void onAmmoChange(EventContextBase context)
        {
            WeaponAmmoChangesContext ammoChangeContext = context as WeaponAmmoChangesContext;
            
            // A full reload rebuilds the inventory with every chamber loaded.
            if(ammoChangeContext.FullReload)
            {
                SetupBullets(ammoChangeContext.MaxAmmo, ammoChangeContext.MaxAmmo);
            }
            else
            {
                if (ammoChangeContext.Change > 0)
                {
                    // Inside a battle arena, any positive change plays the animated reload, which
                    // refills every chamber whatever Change is. Outside an arena, each added round
                    // is loaded and rotated individually.
                    if(BattleArenaInputController.Instance.CurrentBattleArena != null)
                    {
                        ReloadTurnBased();
                    }
                    else
                    {
                        for (int i = 0; i < ammoChangeContext.Change; i++)
                        {
                            ReloadSingleBullet();
                        }
                    }
                }
                else
                {
                    // A zero Change lands here and fires no shots; -2 fires two.
                    for (int i = 0; i < Mathf.Abs(ammoChangeContext.Change); i++)
                    {
                        ShootBullet();
                    }
                }
            }
        }

        public void ShootBullet()
        {
            bullets.RemoveBullet();
            // The ID grows by one per shot, so the target advances one step, e.g. from 60 to 120
            // degrees.
            currentCylinderTargetRotation = rotationStep * bullets.CurrentBulletID;
        }

        public void ReloadSingleBullet()
        {
            bullets.AddBullet();
            currentCylinderTargetRotation = rotationStep * bullets.CurrentBulletID;
        }

        public void ReloadTurnBased()
        {
            // Does nothing when no chamber is spent. tempTimer starts at the 0.5-second threshold,
            // so the first round is added on the next Update.
            if(bullets.CurrentBulletID != 0)
            {
                tempTimer = 0.5f;
                isReloading = true;
            }
        }

        public override void Update()
        {
            if (isReloading)
            {
                turnBasedReloading();
            }

            if (gunCylinderGOTran != null)
            {
                // Only z is eased. refVel carries the SmoothDamp velocity between frames, and
                // maxRotationVelocity caps it in degrees per second.
                currentCylinderRotation.z = Mathf.SmoothDamp(currentCylinderRotation.z, currentCylinderTargetRotation.z, ref refVel, rotationSmoothTime, maxRotationVelocity);
                gunCylinderGOTran.rotation = Quaternion.Euler(currentCylinderRotation);
            }
        }

        /// <summary>
        /// Adds one round every half second and turns the target back one chamber each time. Once
        /// the cylinder is full and has eased back below 1 degree, it spins forward
        /// reloadRotationsCount full turns and then ends.
        /// </summary>
        private void turnBasedReloading()
        {
            tempTimer += Time.deltaTime;

            if (tempTimer >= 0.5f && !bullets.IsBulletsFull())
            { 
                tempTimer = 0f;
                bullets.AddBullet();
                currentCylinderTargetRotation.z -= rotationStep.z;
            }

            if(gunCylinderGOTran != null)
            {
                if (bullets.IsBulletsFull() && currentCylinderRotation.z < 1f)
                {
                    currentCylinderTargetRotation.z = 360 * reloadRotationsCount;
                }

                // Within a degree of the final spin, the angle is folded back near zero. With 2
                // turns and z at 719.6, z becomes 0.4 and the target 0, so the next easing does
                // not unwind the turns.
                if (currentCylinderRotation.z >= reloadRotationsCount * 360 - 1)
                {
                    isReloading = false;
                    currentCylinderTargetRotation.z = 0f;
                    currentCylinderRotation.z = reloadRotationsCount * 360 - currentCylinderRotation.z;
                }
            }
            else
            {
                // Without a cylinder transform, the reload ends as soon as the inventory is full.
                if (bullets.IsBulletsFull())
                {
                    isReloading = false;
                }
            }
        }
    }
}
