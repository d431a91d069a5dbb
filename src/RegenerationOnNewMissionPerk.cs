/*
 * Restores a level-scaled amount of health to one player when a level starts, except on vehicle
 * levels. Applying records the player's ID and level. It then acts at once if the level manager
 * has already started, or waits on the manager's start event. At start the player is looked up by
 * ID; if that player is absent, the perk waits for them to join, heals once and stops listening
 * for joins.
 */
using UnityEngine;

// Grants a certain ammount of health the player has when it resumes the game again
public class RegenerationOnNewMissionPerk : GenericPerk
{
    public int healthRegenerated = 15;
    public int extraHealthPerLevel = 15;
    /// <summary>
    /// Only the ID is kept, so the player is found again by lookup after any wait.
    /// </summary>
    protected int playerID = -1;

    protected void OnDestroy()
    {
        PlayerActionManager.playerJoinedListeners -= OnPlayerJoined;
        if(LevelManager.instanceAvailable)
        {
            LevelManager.instance.startListeners -= OnLevelStarted;
        }
    }

    public override string GetFormattedDescription(int level)
    {
        int healthToRegenerate = healthRegenerated;
        // Level 1 gives the base amount. With the defaults, level 3 gives 15 + 15 × 2 = 45.
        if(level > 1)
        {
            healthToRegenerate += extraHealthPerLevel * (level - 1);
        }
        string formattedDescription = string.Format(localizedDescription, FormatStringForUI(healthToRegenerate.ToString(), healthToRegenerate >= 1));
        return formattedDescription;
    }

    protected override void CopyFrom(GenericPerk perk)
    {
        base.CopyFrom(perk);
        RegenerationOnNewMissionPerk regenerationOnNewMission = perk as RegenerationOnNewMissionPerk;
        if(regenerationOnNewMission != null)
        {
            this.healthRegenerated = regenerationOnNewMission.healthRegenerated;
            this.extraHealthPerLevel = regenerationOnNewMission.extraHealthPerLevel;
            this.playerID = regenerationOnNewMission.playerID;
        }
    }

    protected override void InternalApplyToPlayer(PlayerActionManager player, int level)
    {
        this.playerID = player.playerID;
        this.currentLevel = level;
        LevelManager manager = LevelManager.instance;
        if(manager != null)
        {
            if(manager.started)
            {
                OnLevelStarted();
            }
            else
            {
                // Removing the handler before adding it keeps repeated applications from
                // registering it twice.
                manager.startListeners -= OnLevelStarted;
                manager.startListeners += OnLevelStarted;
            }
        }
    }

    protected void OnLevelStarted()
    {
        PlayerActionManager player = PlayerActionManager.GetPlayerForID(this.playerID);
        // A lookup that returns a different player counts as not found.
        if(player == null || player.playerID != playerID)
        {
            PlayerActionManager.playerJoinedListeners -= OnPlayerJoined;
            PlayerActionManager.playerJoinedListeners += OnPlayerJoined;
        }
        else
        {
            OnPlayerJoined(player);
        }
    }

    protected void OnPlayerJoined(PlayerActionManager player)
    {
        if(player == null || player.playerID != this.playerID)
        {
            return;
        }

        // Leaves the join event as soon as the matching player is seen, even if that player has no
        // Damageable.
        PlayerActionManager.playerJoinedListeners -= OnPlayerJoined;
        Damageable damageable = player.damageable;
        if(damageable == null)
        {
            return;
        }

        // No heal happens when the mission manager is unavailable or a vehicle level is being
        // played.
        if(MissionManager.instanceAvailable && !MissionManager.instance.playingVehicleLevel)
        {
            int healthToRegenerate = healthRegenerated;
            if(currentLevel > 1)
            {
                healthToRegenerate += extraHealthPerLevel * (currentLevel - 1);
            }
            damageable.ModifyHealth(healthToRegenerate, player.transform);
        }
    }
}
