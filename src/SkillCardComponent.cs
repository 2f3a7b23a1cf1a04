/*
 * Drives one skill card in the HUD: a radial cooldown overlay, a keyboard or controller key
 * prompt, and an extra text field that only KnifeThrow skills show.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillCardComponent : UIComponentBase, IDoNotEnumerate
{
    public Image SkillCard;
    public Image Cooldown;

    public Image KeyboardKey;
    public Image ControllerKey;
    public Text TextField;

    public SkillBase SkillReference;

    public override void OnComponentEnable()
    {
        base.OnComponentEnable();
        // With no InputManager instance the card falls back to the keyboard prompt.
        ChangeInput(InputManager.Instance != null ? InputManager.Instance.ControllerConnected : false);
        Show();
    }

    public void SetCooldown(float frac)
    {
        // The fill is the share of the cooldown still remaining: frac 0.25 gives 0.75 of the
        // overlay, and frac 1 clears it.
        Cooldown.fillAmount = 1f - frac;
    }

    public void AssignSkill(SkillBase skill)
    {
        // Starting at 1 leaves a newly assigned skill with an empty overlay.
        SetCooldown(1f);
        SkillReference = skill;

        if (skill is KnifeThrow)
        {
            TextField.gameObject.SetActive(true);
        }
        else
        {
            TextField.gameObject.SetActive(false);
        }
    }

    public void ChangeInput(bool controller)
    {
        if (controller)
        {
            KeyboardKey.gameObject.SetActive(false);
            ControllerKey.gameObject.SetActive(true);
        }
        else
        {
            ControllerKey.gameObject.SetActive(false);
            KeyboardKey.gameObject.SetActive(true);
        }
    }
}
