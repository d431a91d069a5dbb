/*
 * Shows one player's ID, name, remaining lives, level and health, and passes the player on to the
 * money and weapons sub-panels. The health source depends on scope. When MissionManager's current
 * scope equals this panel's scope, the live Damageable is used and its damage events drive
 * updates; otherwise a CharacterData snapshot from CharacterDataManager is shown. Assigning player
 * runs the whole chain: UpdateScope picks the source and rebinds the Damageable, then UpdateHealth
 * redraws. Level-up events refresh the level display through UpdateUI.
 */
using UnityEngine;

public class PlayerUI : MonoBehaviour
{
	public virtual PlayerActionManager player 
    {
        get 
        {
            return mPlayer;
        }

        set 
        {
            if (mPlayer != null)
            {
                // The level listener moves from the old player to the new one, so only the current
                // player's level-ups refresh this panel.
                mPlayer.levelListeners -= OnPlayerLevelUp;
            }

            mPlayer = value;

            if (moneyUI != null)
            {
                moneyUI.player = value;
            }

            if (remainingLivesLabel != null)
            {
                // Lives are read from CharacterDataManager rather than from the player, so the
                // label is updated even when the player is cleared, and it is hidden when no lives
                // remain.
                int livesLeft = CharacterDataManager.instance.LivesLeft();
                remainingLivesLabel.text = StringUtils.IntToString(livesLeft);
                remainingLivesLabel.gameObject.SetActive(livesLeft > 0);
            }

            if (mPlayer != null)
            {
                if (playerIDLabel != null)
                {
                    // For example, playerID 2 shows "P2".
                    playerIDLabel.text = string.Format("P{0}", player.playerID);
                }
                
                if (playerNameLabel != null)
                {
                    if (mPlayer.appearanceManager != null)
                    {
                        playerNameLabel.text = mPlayer.appearanceManager.characterName;
                    }
                    else
                    {
                        playerNameLabel.text = string.Empty;
                    }
                }

                mPlayer.levelListeners += OnPlayerLevelUp;
            }
            
            // Re-applying the current scope reloads the snapshot and rebinds the Damageable for
            // the new player.
            UpdateScope(scope);

            if (weaponsUI != null)
            {
                weaponsUI.player = mPlayer;
            }

            UpdateUI();
        }
    }

    public PlayerWeaponsUI  weaponsUI;

    protected PlayerActionManager mPlayer;
    protected CharacterData data;
    protected bool playerDataLoaded;

    protected Damageable playerDamageable;

    public UISprite playerIcon;
    public UISprite playerIconDead;
    public UILabel playerIDLabel;
    public UILabel remainingLivesLabel;
    public UILabel playerNameLabel;
    public MoneyUI moneyUI;
    public UISlider healthSlider;
    public HealthBar healthBar;
    public UILabel healthLabel;
    public UILabel levelLabel;

    [SerializeField]
    protected Animator    levelAnimator;

    [SerializeField]
    protected PlayerActionManager.PlayerScope scope = PlayerActionManager.PlayerScope.Character;

    void OnDestroy()
    {
        // Clearing the player removes the level listener. It also removes the damage listener
        // through UpdateScope, because a null player yields no Damageable.
        player = null;
    }

    void OnEnable()
    {
        // Scope is re-checked on every enable, so a change in MissionManager's current scope since
        // the last check switches the health source.
        UpdateScope(scope);
        UpdateUI();

        if (weaponsUI != null)
        {
            weaponsUI.UpdateUI();
        }
    }

    public void UpdateUI()
    {
        if (player == null)
        {
            return;
        }

        UpdateHealth();
                
        // When levels are pending, the animator's show flag is raised and the label shows
        // localized pending text instead of the level number.
        bool playerHasLevelsPending = player.HasLevelsPending();
        if (levelAnimator != null && levelAnimator.isActiveAndEnabled)
        {
            levelAnimator.SetBool(HashedParameters.B_SHOW, playerHasLevelsPending);
        }

        if (levelLabel != null)
        {
            if (playerHasLevelsPending)
            {
                levelLabel.text = Localization.Get("LEVEL_PENDING_LABEL", true);
            }
            else
            {
                levelLabel.text = player.currentLevel.ToString();
            }
        }
    }

    public void UpdateScope(PlayerActionManager.PlayerScope newScope)
    {
        scope = newScope;

        // playerDataLoaded is true only when a MissionManager exists and its current scope
        // matches. The snapshot is fetched only when that is false and a player is set; otherwise
        // data keeps its previous value.
        playerDataLoaded = MissionManager.instanceAvailable && MissionManager.instance.currentScope == scope;
        if (!playerDataLoaded  &&  player != null)
        {
            data = CharacterDataManager.DataForPlayer(player.playerID, scope);
        }

        UpdateDamageable(player);
    }

    private void UpdateDamageable(PlayerActionManager player)
    {
        Damageable damageable = GetDamageableForCurrentScope(player);
        // The same non-null Damageable is not subscribed again. Any other result, including null,
        // unsubscribes the old one and rebinds the health bar.
        if (damageable != null && damageable == playerDamageable)
        {
            return;
        }

        if (playerDamageable != null)
        {
            playerDamageable.listenersDamage -= OnPlayerDamaged;
        }

        playerDamageable = damageable;

        if (playerDamageable != null)
        {
            playerDamageable.listenersDamage += OnPlayerDamaged;
        }

        if (healthBar != null)
        {
            healthBar.damageable = playerDamageable;
        }

        UpdateHealth();
    }

    /// <summary>
    /// Updates the Total health. The current health will be updated as callbacks arrive
    /// </summary>
    protected virtual void UpdateHealth()
    {
        // health stays 0 when neither branch runs, either because the scope is loaded without a
        // Damageable or because there is no snapshot, and that selects the dead icon below.
        int health = 0;

        if (playerDataLoaded)
        {
            if (playerDamageable != null)
            {
                health = playerDamageable.health;
                if (healthLabel != null)
                {
                    if (health > 0)
                    {
                        healthLabel.text = string.Format("{0}/{1}", health, playerDamageable.initialHealth);
                    }
                    else
                    {
                        // The live branch shows a localized KO text; the snapshot branch below
                        // writes a fixed "- KO -".
                        healthLabel.text = Localization.Get("KO_UI", true);
                    }
                }

                if (healthSlider != null)
                {
                    // Example: 45 of 60 health sets the slider to 0.75.
                    healthSlider.value = (float)health / (float)playerDamageable.initialHealth;
                }
            }
        }
        else if (data != null)
        {
            health = data.health;

            int initialHealth = data.initialHealth;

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
                // In this branch the bar has no Damageable bound, since UpdateDamageable set it to
                // null, so it is fed the numbers directly.
                healthBar.UpdateWithHealth(health, initialHealth, 0);
            }

            if (healthSlider != null)
            {
                healthSlider.value = (float)health / (float)initialHealth;
            }
        }


        // update the icon 
        if (player != null)
        {
            var appearance = player.appearanceManager;
            if (appearance != null)
            {
                if (playerIcon != null)
                {
                    if (health <= 0)
                    {
                        // Health of 0 or below picks the dead icon; MakePixelPerfect then resizes
                        // the widget to the chosen sprite.
                        playerIcon.spriteName = appearance.iconSpriteNameDead;
                    }
                    else
                    {
                        playerIcon.spriteName = appearance.iconSpriteName;
                    }

                    playerIcon.MakePixelPerfect();
                }
                
                if (playerIconDead != null)
                {
                    // The separate dead icon always shows the dead sprite, whatever the health.
                    playerIconDead.spriteName = appearance.iconSpriteNameDead;
                    playerIconDead.MakePixelPerfect();
                }
            }
        }
    }

    #region Callbacks

    protected void OnPlayerLevelUp(PlayerActionManager player_)
    {
        UpdateUI();
    }

    /// <summary>
    /// Damage events only redraw health; the amount, impact point and direction are not used.
    /// </summary>
    protected void OnPlayerDamaged(Damageable damaged, int amount, Vector3 impactPoint, Vector3 damageDirection)
    {
        UpdateHealth();
    }

    #endregion

    #region Private

    private Damageable GetDamageableForCurrentScope(PlayerActionManager player)
    {
        if (player == null)
        { 
            return null;
        }

        // Outside the loaded scope no Damageable is returned, which makes UpdateHealth fall back
        // to the CharacterData snapshot.
        if (!playerDataLoaded)
        {
            return null;
        }

        return player.damageable;
    }
    #endregion
}
