/*
 * Runs the HUD for the revolver cylinder, the health and blood bars, two action-point cards and
 * the score. Each bar is a sprite picked by index from an array and driven by bus events. Images
 * fade out after three idle seconds through one shared Fade coroutine: StartFade restarts it,
 * SetVisible stops it and holds full alpha, and SetAlpha applies the alpha.
 * ToggleHUDComponentEvent shows or hides single parts by HUDComponents value.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class HudComponent : UIComponentBase
{
    public Image Cylinder;
    public Image HealthBar;
    [Tooltip("Metal overlay originaly used for invincibility.")]
    public Image HealthBarOverlay;
    public Image BloodBar;
    public Image Ap1;
    public Image Ap2;

    public Image HudBackground;
    
    public Text ScorePoints;
    public Text ScoreShadow;

    /// <summary>
    /// Indexed by the current ammo, so it needs an entry for every ammo count from 0 up.
    /// </summary>
    public Sprite[] CylinderRotatingSprites;
    /// <summary>
    /// Indexed 0 to 10 by SetHealth.
    /// </summary>
    public Sprite[] HealthBarSprites;
    /// <summary>
    /// Indexed by the blood amount truncated to an int, so 3.7 picks entry 3.
    /// </summary>
    public Sprite[] BloodBarSprites;
    /// <summary>
    /// Needs at least three entries, because OnApChange uses indices 0, 1 and 2.
    /// </summary>
    public Sprite[] ApCards;

    /// <summary>
    /// Kept across enables, so OnComponentEnable knows whether to show the AP cards.
    /// </summary>
    bool InBattle;

    /// <summary>
    /// Fetched in Start and available only after it.
    /// </summary>
    Animator CylinderAnimator;

    Color CurrentFadeColor;
    /// <summary>
    /// The running Fade, or null when none runs or SetVisible has stopped it.
    /// </summary>
    Coroutine FadeCoroutine;

    /// <summary>
    /// Values also arrive as ToggleEventContext.Info, so senders must pass numbers that match this
    /// order.
    /// </summary>
    public enum HUDComponents
    {
        Cylinder,
        HealthBar,
        BloodBar,
        DynamiteCounter,
        ScorePoints,
        HealthBarOverlay
    }

    bool FadeOnEnable = false;

    public override void Start()
    {
        base.Start();
        CylinderAnimator = Cylinder.GetComponent<Animator>();
    }

    /// <summary>
    /// Each time the object is enabled, the HUD starts at full alpha and then fades.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();
        
        StartFade();
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<PlayerPrimaryWeaponAmmoChangesEvent>(OnPrimaryWeaponAmmoChange);
        Subscribe<RespawnStartsEvent>(OnRespawnStart);

        Subscribe<PlayerHealthChangesEvent>(OnPlayerHealthChanges);
        Subscribe<BloodAmountChangesEvent>(OnBloodAmountChange);

        Subscribe<PlayerSecondaryWeaponAmmoChangesEvent>(OnDynamiteCountChange);

        Subscribe<ScorePointsChangeEvent>(OnScorePointsChange);

        Subscribe<ToggleHUDComponentEvent>(OnHUDComponentToggle);

        Subscribe<BattleEnteredEvent>(OnBattleEntered);
        Subscribe<BattleEndsEvent>(OnBattleEnds);

        Subscribe<UpdateAPEvent>(OnApChange);

        Subscribe<InputDrawWeaponEvent>(OnWeaponDraw);
        Subscribe<InputHolsterWeaponEvent>(OnWeaponHolster);
    }

    private void OnWeaponHolster(EventContextBase context)
    {
        StartFade();
    }

    /// <summary>
    /// While the radial menu is open, drawing a weapon leaves the current fade alone. Otherwise the
    /// HUD stays at full alpha until the next StartFade.
    /// </summary>
    private void OnWeaponDraw(EventContextBase context)
    {
        if(BattleArenaInputController.Instance.ArenaState == BattleArenaInputController.BattleArenaGUIState.RadialMenuOpen)
        {
            return;
        }
        SetVisible();
    }

    /// <summary>
    /// Two AP shows cards 1 and 0, and one AP shows cards 2 and 1. Any other count, including 0,
    /// shows card 2 on both.
    /// </summary>
    void OnApChange(EventContextBase context)
    {
        var ctx = (APEventContext)context;
        if (ctx.ApCount == 2)
        {
            Ap1.sprite = ApCards[1];
            Ap2.sprite = ApCards[0];
        }
        else if (ctx.ApCount == 1)
        {
            Ap1.sprite = ApCards[2];
            Ap2.sprite = ApCards[1];
        }
        else
        {
            Ap1.sprite = ApCards[2];
            Ap2.sprite = ApCards[2];
        }
    }

    /// <summary>
    /// Hides the AP cards and records the end of the battle for later enables.
    /// </summary>
    void OnBattleEnds(EventContextBase context)
    {
        Ap1.gameObject.SetActive(false);
        Ap2.gameObject.SetActive(false);
        InBattle = false;
    }

    /// <summary>
    /// A new battle starts with the two-AP cards.
    /// </summary>
    void OnBattleEntered(EventContextBase context)
    {
        InBattle = true;
        Ap1.gameObject.SetActive(true);
        Ap2.gameObject.SetActive(true);
        Ap1.sprite = ApCards[1];
        Ap2.sprite = ApCards[0];
    }

    /// <summary>
    /// Info is cast to HUDComponents; a value matching no case changes nothing.
    /// </summary>
    void OnHUDComponentToggle(EventContextBase context)
    {
        ToggleEventContext ctx = (ToggleEventContext)context;

        if (ctx.Toggle)
        {
            ActivateHUDComponent((HUDComponents)ctx.Info);
        }
        else
        {
            DeactivateHUDComponent((HUDComponents)ctx.Info);
        }
    }

    /// <summary>
    /// Puts a dot before the last three digits: 1234 becomes "$ 1.234", 1005 becomes "$ 1.005"
    /// through the "000" format, and 999 stays "$ 999". Only one dot is added, so 1234567 becomes
    /// "$ 1234.567". The texts are written only when ScoreShadow is assigned.
    /// </summary>
    public void OnScorePointsChange(EventContextBase eventContext)
    {
        var realContext = (ScorePointsChangeEventContext)eventContext;

        string x = "$ ";
        x += realContext.currentScore >= 1000 ? (realContext.currentScore / 1000).ToString() + "." : string.Empty;
        x +=  realContext.currentScore < 1000 ? realContext.currentScore.ToString() : (realContext.currentScore % 1000).ToString("000");

        if (ScoreShadow != null)
        {
            ScoreShadow.text = x;
            ScorePoints.text = x;
        }
    }

    void OnDynamiteCountChange(EventContextBase context)
    {
        var realContext = (WeaponAmmoChangesContext)context;
        UpdateNumberOfDynamites(realContext.CurrentAmmo);
    }

    private void OnBloodAmountChange(EventContextBase context) {
        var realContext = (BloodAmountChangesContext)context;
        SetBlood((int)realContext.CurrentBloodAmount);
    }

    void OnPlayerHealthChanges(EventContextBase context)
    {
        var realContext = (PlayerHealthChangesContext)context;
        SetHealth(realContext.CurrentHealth, realContext.MaxHealth);
    }

    void OnRespawnStart(EventContextBase context)
    {
        CylinderAnimator.SetTrigger("respawn");
    }

    /// <summary>
    /// Shows the HUD and moves the cylinder to the new ammo count. It then restarts the fade, so
    /// the HUD stays fully visible for three more seconds.
    /// </summary>
    void OnPrimaryWeaponAmmoChange(EventContextBase context)
    {
        var realContext = (WeaponAmmoChangesContext)context;
        SetVisible();
        Cylinder.sprite = CylinderRotatingSprites[realContext.CurrentAmmo];
       
        CylinderAnimator.SetInteger("ammo", realContext.CurrentAmmo);
        StartFade();
    }

    public void SetVisible()
    {
        if(FadeCoroutine != null)
        {
            StopCoroutine(FadeCoroutine);
            FadeCoroutine = null;
        }
        SetAlpha(1f);
    }

    /// <summary>
    /// Coroutines cannot start on an inactive object, so nothing happens while this object or
    /// component is disabled; otherwise any running fade is replaced.
    /// </summary>
    public void StartFade()
    {
        if (!(this.gameObject.activeSelf && this.enabled))
        {
            return;
        }

        if (FadeCoroutine != null)
        {
            StopCoroutine(FadeCoroutine);
        }
        FadeCoroutine = StartCoroutine(Fade());
    }

    /// <summary>
    /// Pulls the current weapon state by event, reading whatever responders stored on the context
    /// once Notify returns; weapons left null are skipped. It ends by activating every part and
    /// then hiding the score.
    /// </summary>
    public override void OnComponentEnable()
    {
        base.OnComponentEnable();

        var context = new WeaponInfoRequestEventContext(this);

        Notify<PlayerWeaponInfoRequestEvent>(context);

        if (InBattle)
        {
            Ap1.gameObject.SetActive(true);
            Ap2.gameObject.SetActive(true);
        }
        else
        {
            Ap1.gameObject.SetActive(false);
            Ap2.gameObject.SetActive(false);
        }

        if(context.Explosive != null)
        {
            UpdateNumberOfDynamites(context.Explosive.CurrentAmmo);
        }

        if(context.Primary != null)
        {
            Cylinder.sprite = CylinderRotatingSprites[context.Primary.CurrentAmmo];
            CylinderAnimator.SetInteger("ammo", context.Primary.CurrentAmmo);
        }

        this.Show();
        this.ActivateAll();
        DeactivateHUDComponent(HUDComponents.ScorePoints);
    }

    public void ActivateHUDComponent(HUDComponents component)
    {
        switch (component)
        {
            case HUDComponents.Cylinder:
                Cylinder.gameObject.SetActive(true);
                break;
            case HUDComponents.BloodBar:
                BloodBar.gameObject.SetActive(true);
                break;
            case HUDComponents.DynamiteCounter:
                break;
            case HUDComponents.HealthBar:
                HealthBar.gameObject.SetActive(true);
                break;
            case HUDComponents.ScorePoints:
                if (ScorePoints != null)
                {
                    ScorePoints.gameObject.SetActive(true);
                    ScoreShadow.gameObject.SetActive(true);
                }
                break;
            case HUDComponents.HealthBarOverlay:
                HealthBarOverlay.gameObject.SetActive(true);
                break;
        }
    }

    public void ActivateAll()
    {
        ActivateHUDComponent(HUDComponents.BloodBar);
        ActivateHUDComponent(HUDComponents.Cylinder);
        ActivateHUDComponent(HUDComponents.DynamiteCounter);
        ActivateHUDComponent(HUDComponents.HealthBar);
        ActivateHUDComponent(HUDComponents.HealthBarOverlay);
        ActivateHUDComponent(HUDComponents.ScorePoints);
    }

    public void DeactivateHUDComponent(HUDComponents component)
    {
        switch (component)
        {
            case HUDComponents.Cylinder:
                Cylinder.gameObject.SetActive(false);
                break;
            case HUDComponents.BloodBar:
                BloodBar.gameObject.SetActive(false);
                break;
            case HUDComponents.DynamiteCounter:
                break;
            case HUDComponents.HealthBar:
                HealthBar.gameObject.SetActive(false);
                break;
            case HUDComponents.ScorePoints:
                if (ScorePoints != null)
                {
                    ScorePoints.gameObject.SetActive(false);
                    ScoreShadow.gameObject.SetActive(false);
                }
                break;
            case HUDComponents.HealthBarOverlay:
                HealthBarOverlay.gameObject.SetActive(false);
                break;
        }
    }

    public void DeactivateAll()
    {
        DeactivateHUDComponent(HUDComponents.BloodBar);
        DeactivateHUDComponent(HUDComponents.Cylinder);
        DeactivateHUDComponent(HUDComponents.DynamiteCounter);
        DeactivateHUDComponent(HUDComponents.HealthBar);
        DeactivateHUDComponent(HUDComponents.HealthBarOverlay);
        DeactivateHUDComponent(HUDComponents.ScorePoints);
    }

    public void SetBlood(int blood)
    {
        BloodBar.sprite = BloodBarSprites[blood];
    }

    /// <summary>
    /// Maps the health ratio to a sprite index from 0 to 10. For example, 7 of 10 gives 7, and 2 of
    /// 3 gives 6.67, which rounds to 7. 45 of 100 gives 4, because Mathf.Round sends halves to the
    /// even number. Negative health clamps to 0.
    /// </summary>
    public void SetHealth(int currentHealth, int maxHealth)
    {
        int v = (int)Mathf.Clamp(Mathf.Round((((float)currentHealth) / ((float)maxHealth)) * 10), 0, maxHealth);

        HealthBar.sprite = HealthBarSprites[v];
    }

    /// <summary>
    /// Only active images take the new colour, and inactive ones keep their old alpha until a later
    /// call while they are active. The score texts are never faded.
    /// </summary>
    public void SetAlpha(float a)
    {
        CurrentFadeColor = new Color(1, 1, 1, a);

        if (Cylinder.IsActive()) Cylinder.color = CurrentFadeColor;
        if (BloodBar.IsActive()) BloodBar.color = CurrentFadeColor;
        if (Ap1.IsActive()) Ap1.color = CurrentFadeColor;
        if (Ap2.IsActive()) Ap2.color = CurrentFadeColor;
        if (HealthBar.IsActive()) HealthBar.color = CurrentFadeColor;
        if (HudBackground.IsActive()) HudBackground.color = CurrentFadeColor;
    }

    public void UpdateNumberOfDynamites(int ammo)
    {
    }

    /// <summary>
    /// Holds full alpha for 3 s, then lowers alpha by 0.02 every 0.02 s. That takes about 50 steps,
    /// or one second, and it ends at exactly 0.
    /// </summary>
    public IEnumerator Fade()
    {
        SetAlpha(1f);

        yield return Timeline.WaitForSeconds(3f);

        for (float i = 0f; i < 1f; i += 0.02f)
        {
            SetAlpha(1f - i);
            yield return Timeline.WaitForSeconds(0.02f);
            
        }

        SetAlpha(0f);
        FadeCoroutine = null;

    }
}
