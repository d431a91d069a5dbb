/*
 * Variant of PlayerUI that fills the health widgets from a CharacterData snapshot for its scope
 * whenever that scope is not the one MissionManager currently has loaded. The player setter loads
 * the snapshot before running the base setter, then detaches the health bar. UpdateHealth lets the
 * base draw first and then overwrites the widgets from the snapshot.
 */
using UnityEngine;

public class PlayerUIStore : PlayerUI
{
    #region State

    protected CharacterData playerData;

    protected bool actualScopeLoaded;
    
    #endregion

	public override PlayerActionManager player 
    {
        get 
        {
            return base.player;
        }

        set 
        {
            // Computed before base.player runs, because the base setter calls the overridden
            // UpdateHealth, which reads this flag.
            actualScopeLoaded = MissionManager.instanceAvailable && MissionManager.instance.currentScope == scope;
            if (actualScopeLoaded)
            {
                base.player = value;
                return;
            }

            if (value != null)
            {
                playerData = CharacterDataManager.DataForPlayer(value.playerID, scope);
            }

            base.player = value;

            if (healthBar != null)
            {
                // The bar is left without a Damageable, so the values passed to UpdateWithHealth
                // are what it displays.
                healthBar.damageable = null;
            }

            UpdateHealth();
		}
	}
	
    protected override void UpdateHealth()
    {
        base.UpdateHealth();
        // In the loaded scope the base's live values stand. Otherwise they are overwritten; for
        // example, snapshot health 0 of 80 shows "- KO -", an empty slider and the dead icon.
        if (playerData == null || actualScopeLoaded)
        {
            return;
        }

        int health = playerData.health;

        int initialHealth = playerData.initialHealth;

        if (healthLabel != null)
        {
            if (health > 0)
            {
                healthLabel.text = string.Format("{0}/{1}", health, initialHealth);
            }
            else
            {
                healthLabel.text = "- KO -";
            }
        }
        
        if (healthBar != null)
        {
            healthBar.UpdateWithHealth(health, initialHealth, 0);
        }
        
        if (healthSlider != null)
        {
            healthSlider.value = (float)health / (float)initialHealth;
        }
        
        // Only playerIcon is updated here, without MakePixelPerfect; playerIconDead keeps what the
        // base set.
        if (playerIcon != null && player != null)
        {
            // update the icon 
            var appearance = player.appearanceManager;
            if (appearance != null)
            {
                if (health <= 0)
                {
                    playerIcon.spriteName = appearance.iconSpriteNameDead;
                }
                else
                {
                    playerIcon.spriteName = appearance.iconSpriteName;
                }
            }
        }
    }
}
