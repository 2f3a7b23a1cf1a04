/*
 * Tracks an object's health, reports each hit as a HealthChangesEvent of type Explosion, and picks
 * a sprite by the fraction of health left; respawn restores full health and its sprite.
 */
using System;
using UnityEngine;

public class ExplosiveHealth : MyBehaviour {
    [Serializable]
    public class HealthSpriteMapping {
        public float UpperHealthTresh;
        public float LowerHealthTresh;
        public Sprite Sprite;
    }

    public int CurrentHealth = 5;
    public int MaxHealth = 5;
    public SpriteRenderer Renderer;
    public HealthSpriteMapping[] SpriteMappings;

    protected override void SubscribeForEvents() {
        base.SubscribeForEvents();

        Subscribe<RespawnStartsEvent>(OnRespawn);
    }

    private void OnRespawn(EventContextBase context) {
        CurrentHealth = MaxHealth;
        SetSprite();
    }

    public void Damage(int damageAmount) {
        if(CurrentHealth > 0) {
            int healthChange;
            // Health is clamped at zero: e.g. health 2 and damage 5 give a change of -2 and health
            // 0. At zero no further events are sent, though the sprite is still refreshed.
            if(CurrentHealth - damageAmount <= 0) {
                healthChange = -CurrentHealth;
                CurrentHealth = 0;
            } else {
                healthChange = -damageAmount;
                CurrentHealth = CurrentHealth - Mathf.Abs(damageAmount);
            }
            Notify<HealthChangesEvent>(new HealthChangesContext(this, CurrentHealth, MaxHealth, healthChange, Vector3.zero, Vector3.zero, Ammo.DamageType.Explosion));
        }
        SetSprite();
    }

    public void SetSprite() {
        if(Renderer == null) {
            return;
        }
        float healthQuot = (float)CurrentHealth / (float)MaxHealth;
        for(int i = 0; i < SpriteMappings.Length; i++) {
            // A mapping matches when lower < ratio <= upper and the first match wins; e.g. 3 of 5
            // gives 0.6. At zero health a mapping needs a lower threshold below 0 to match.
            if(healthQuot > SpriteMappings[i].LowerHealthTresh && healthQuot <= SpriteMappings[i].UpperHealthTresh) {
                Renderer.sprite = SpriteMappings[i].Sprite;
                break;
            }
        }
    }
}
