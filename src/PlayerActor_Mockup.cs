/*
 * Drives the player's aiming. Mouse movement sets an aim angle, clamped between the min and max
 * limits, and builds up horizontal movement that flips the actor once it passes a threshold.
 * StartAim turns on the Spine path constraint and starts a coroutine that sways an extra tipping
 * angle back and forth each fixed step, moves the path from the combined angle and redraws a
 * raycast targeting line. Shoot spawns the shot at the gun tip, rotated by that same combined
 * angle, so the shot follows the drawn line. Start must run first to fetch the path constraint.
 */
using Spine.Unity;
using System.Collections;
using UnityEngine;

public class PlayerActor_Mockup : Actor_Mockup {
    public SkeletonUtilityBone GunTip;
    public SkeletonUtility SkUtil;
    public LineRenderer TargetingLine;
    public float MaxAimingAngle = 80.0f;
    public float MinAimingAngle = -60.0f;
    public float FlippingTreshold = 70.0f;
    public float Sensitivity;
    public float CenterParameter;
    public LayerMask AimingMask;
    public float AccuracyRange = 3.0f;
    public float TippingSpeed = 4.0f;

    private float AimingAngle = 0.0f;
    private float CurrentX = 0.0f;
    private Spine.PathConstraint Path;
    private Vector3 LastMousePos;
    private Coroutine AngleTippingCoroutine;
    private float TippingAngle = 0.0f;
    private Color StartColor = new Color(1, 1, 1, 0.7f);
    private Color EndColor = new Color(1, 1, 1, 0.05f);
    public float TargetingLineWidth = 0.1f;

    public override void Start() {
        base.Start();
        // Takes the skeleton's first path constraint, which every aiming method uses, so the
        // skeleton needs at least one.
        Path = SkUtil.skeletonAnimation.Skeleton.PathConstraints.Items[0];
    }

    public override TrainingShot Shoot() {
        base.Shoot();
        Quaternion ammunitionRotation = 
            Quaternion.Euler(0.0f, 0.0f, FacingRight ? AimingAngle + TippingAngle : 180.0f - (AimingAngle + TippingAngle));
        GameObject ammunition = Instantiate(ShotPrefab, GunTip.transform.position, ammunitionRotation);
        Rigidbody2D rigidAmmunition = ammunition.GetComponent<Rigidbody2D>();
        // After the rotation, the shot's local right axis is the firing direction.
        rigidAmmunition.AddForce(ammunition.transform.right * Force);
        TrainingShot shot = ammunition.GetComponent<TrainingShot>();
        shot.enabled = true;

        shot.PlayerShot = true;
        return shot;
    }

    public void AimUpdate() {
        Vector2 MouseMovement = Input.mousePosition - LastMousePos;
        LastMousePos = Input.mousePosition;
        AimingAngle += MouseMovement.y * Sensitivity;
        ConstrainAimingAngle();
        // Horizontal movement adds up until CheckFlipping turns the actor and resets the total.
        CurrentX += MouseMovement.x;
        CheckFlipping();
    }

    public void StartAim() {
        Path.Data.PositionMode = Spine.PositionMode.Percent;
        Path.TranslateMix = 1.0f;
        TargetingLine.gameObject.SetActive(true);
        // The handle is kept so that EndAim can stop this coroutine.
        AngleTippingCoroutine = StartCoroutine(TipTheAngle());
    }

    public void EndAim() {
        AimingAngle = 0.0f;
        // A mix of zero removes the path's influence on the pose.
        Path.TranslateMix = 0.0f;
        TargetingLine.gameObject.SetActive(false);
        if (AngleTippingCoroutine != null) {
            StopCoroutine(AngleTippingCoroutine);
        }
    }

    private void ConstrainAimingAngle() {
        if (AimingAngle > MaxAimingAngle) {
            AimingAngle = MaxAimingAngle;
        }
        if (AimingAngle < MinAimingAngle) {
            AimingAngle = MinAimingAngle;
        }
    }

    private void CheckFlipping() {
        // Only movement against the current facing can flip. With a threshold of 70 while facing
        // right, leftward movement totalling more than 70 flips left, mirrors the scale and clears
        // the total.
        if (FacingRight && CurrentX < -FlippingTreshold) {
            FacingRight = false;
            transform.localScale = new Vector3(-1, 1, 1);
            CurrentX = 0.0f;
        }
        if (!FacingRight && CurrentX > FlippingTreshold) {
            FacingRight = true;
            transform.localScale = new Vector3(1, 1, 1);
            CurrentX = 0.0f;
        }
    }

    private void SetPathValue() {
        float combination = AimingAngle + TippingAngle;
        // Positive angles map onto 0 to CenterParameter and the rest onto CenterParameter to 1.
        // With Max 80, Min -60 and Center 0.4, an angle of 40 gives 0.2, 80 gives 0 and -30 gives
        // 0.5*0.6+0.4 = 0.7.
        if (combination > 0) {
            float fraction = (MaxAimingAngle - combination) / MaxAimingAngle;
            Path.Position = fraction * CenterParameter;
        } else {
            float fraction = (combination) / MinAimingAngle;
            float remainder = 1.0f - CenterParameter;
            Path.Position = fraction * remainder + CenterParameter;
        }
    }

    public void DrawStraightLines(float maxLength) {
        float tip = TippingAngle + AimingAngle;

        Vector3[] vectors = new Vector3[2];
        vectors[0] = GunTip.transform.position;
        Vector3 tipVector = new Vector3();
        // The direction is built from the absolute angle, then signed: facing sets x and the
        // angle's sign sets y. For example, -30 facing left gives (-0.866, -0.5).
        float angle = Mathf.Abs(tip);
        angle *= Mathf.Deg2Rad;
        tipVector.x = Mathf.Cos(angle) * (FacingRight ? 1.0f : -1.0f);
        tipVector.y = Mathf.Sin(angle) * (tip > 0 ? 1.0f : -1.0f);
        // The line ends at the first hit on AimingMask within maxLength, otherwise at full length.
        RaycastHit2D hit = Physics2D.Raycast(vectors[0], tipVector, maxLength, AimingMask);
        if (hit) {
            vectors[1] = hit.point;
        } else {
            vectors[1] = vectors[0] + tipVector * maxLength;
        }

        TargetingLine.positionCount = 2;
        TargetingLine.SetPositions(vectors);
        TargetingLine.startWidth = TargetingLineWidth;
        TargetingLine.endWidth = TargetingLineWidth;
        TargetingLine.sortingOrder = 100;
        TargetingLine.startColor = StartColor;
        TargetingLine.endColor = EndColor;
    }

    public IEnumerator TipTheAngle() {
        bool ascend = true;
        TippingAngle = 0.0f;
        while (true) {
            // The rate is AccuracyRange/TippingSpeed degrees per second. With the defaults that is
            // 0.75, so a sweep from -3 to 3 takes 8 seconds. It uses fixedDeltaTime to match the
            // WaitForFixedUpdate step.
            float change = AccuracyRange / TippingSpeed;
            if (ascend) {
                TippingAngle += Time.fixedDeltaTime * change;
                if (TippingAngle > AccuracyRange) {
                    TippingAngle = AccuracyRange;
                    ascend = false;
                }
            } else {
                TippingAngle -= Time.fixedDeltaTime * change;
                if (TippingAngle < -AccuracyRange) {
                    TippingAngle = -AccuracyRange;
                    ascend = true;
                }
            }
            SetPathValue();
            DrawStraightLines(15.0f);
            yield return new WaitForFixedUpdate();
        }
    }
}
