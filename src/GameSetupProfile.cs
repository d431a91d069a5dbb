/*
 * Defines a setup asset that holds a starting mission, default items per player scope and default
 * perks per difficulty. GameSetupManager pushes the game mode, player count and difficulty into it
 * through the setters. Then SetupGame applies perks through PerksManager, and SetupLevel creates
 * players through the manager's InstantiatePlayer. Player creation then fills each new player's
 * inventory with the items for its scope.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "GameProfile_", menuName = "Game Setup Profile")]
public class GameSetupProfile : ScriptableObject
{
	[SerializeField]
	protected Mission startingMission = null;

	[Tooltip("Starting items in each scope")]
	[SerializeField]
	protected ItemsPerScope[] startingItemsPerScope = new ItemsPerScope[0];
	
	[Tooltip("Starting items in each scope")]
	[SerializeField]
	protected PerksByDifficulty[] startingPerksByDifficulty = new PerksByDifficulty[0];

	/// <summary>
	/// This array holds one perk list slot per player; slot i belongs to player id i + 1. It has
	/// length 0 until SetNumberOfPlayers runs, and the new slots start out null.
	/// </summary>
	protected List<GenericPerk>[] perksSelectedByPlayer = new List<GenericPerk>[0];

	public GameMode gameMode { get; protected set; }
	
	public int numberOfPlayers { get; protected set; }

	public DifficultyLevel difficultyLevel { get; protected set; }

	public virtual void SetGameMode(GameMode gamemode_)
	{
		gameMode = gamemode_;
	}

	public virtual void SetNumberOfPlayers(int numberOfPlayers_)
	{
		numberOfPlayers = numberOfPlayers_;

		// Setting the player count replaces the array, so any perk lists stored before are
		// discarded.
		perksSelectedByPlayer = new List<GenericPerk>[numberOfPlayers_];
	}

	public virtual void SetDifficultyLevel(DifficultyLevel difficultyLevel_)
	{
		difficultyLevel = difficultyLevel_;
	}

	public virtual void SetupGame()
	{
		PerksManager perksManager = PerksManager.instance;
		
		// Defaults are reset first, so perks from an earlier session do not carry over.
		perksManager.ResetDefaultPerks();

		List<GenericPerk> perksSetForDifficulty = null;

		foreach (PerksByDifficulty perksByDifficulty in startingPerksByDifficulty)
		{
			// The first entry for the current difficulty wins. With no match, no difficulty perks
			// are applied.
			if (perksByDifficulty.difficultyLevel == difficultyLevel)
			{
				perksSetForDifficulty = perksByDifficulty.perks;

				break;
			}
		}

		if (perksSetForDifficulty != null)
		{
			for (int i = 0; i < numberOfPlayers; i++)
			{
				// Player ids are 1-based. All players get the same difficulty list.
				perksManager.SelectDefaultPerkListForPlayerID(null, i + 1, perksSetForDifficulty);
			}
		}

		// Per-player selections are applied after the difficulty list, so for the same player id
		// they are the last call made.
		for (int i = 0; i < perksSelectedByPlayer.Length; i++)
		{
			perksManager.SelectDefaultPerkListForPlayerID(null, i + 1, perksSelectedByPlayer[i]);
		}
	}

	public virtual void SetupLevel(GameSetupManager gameSetupManager, bool useVehicles)
	{
		// The vehicle setup takes priority over the game mode. Every mode other than Single,
		// default included, gets the two-player character setup.
		if (useVehicles)
		{
			ConfigureVehicle(gameSetupManager);
		}
		else
		{
			switch (gameMode)
			{
				case GameMode.Single:
					ConfigureSinglePlayer(gameSetupManager);
					break;
				case GameMode.Competitive:
				case GameMode.Cooperative:
				case GameMode.Contraoperative:
				default:
					ConfigureCooperative(gameSetupManager);
					break;
			}
		}
	}

	public virtual Mission StartingMission(DifficultyLevel difficultyLevel, int cityArea)
	{
		// Returns the serialized mission, whatever difficulty or area is passed.
		return startingMission;
	}

	protected void ConfigureSinglePlayer(GameSetupManager gameSetupManager)
	{
		PlayerActionManager playerManager = CreatePlayer(gameSetupManager, 1, PlayerActionManager.PlayerScope.Character);

		playerManager.Initialize();

		// Only player 1 is created, and player 2's inputs are unsubscribed.
		UserInputManager.UnsubscribeAllUserInputsForPlayer(2);
	}

	protected void ConfigureCooperative(GameSetupManager gameSetupManager)
	{
		PlayerActionManager player1Manager = CreatePlayer(gameSetupManager, 1, PlayerActionManager.PlayerScope.Character);

		player1Manager.Initialize();

		PlayerActionManager player2Manager = CreatePlayer(gameSetupManager, 2, PlayerActionManager.PlayerScope.Character);

		player2Manager.Initialize();
	}

	protected void ConfigureVehicle(GameSetupManager gameSetupManager)
	{
		PlayerActionManager playerManager = CreatePlayer(gameSetupManager, 1, PlayerActionManager.PlayerScope.Vehicle);
				
		TankActionManager tankActionController1 = null;

        // A vehicle prefab may carry several TankActionManager components, one per seat.
        TankActionManager[] allTanks = playerManager.GetComponents<TankActionManager>();

        for (int i = 0; i < allTanks.Length; i++)
        {
            TankActionManager tankActionManager = allTanks[i];

            // The tank with playerID 1 is kept. In a one-player game every other tank component is
            // destroyed and skipped. All tanks that are kept, player 1's included, are
            // initialized.
            if (tankActionManager.playerID == 1)
            {
                tankActionController1 = tankActionManager;
            }
            else if (numberOfPlayers == 1)
            {
                DestroyImmediate(tankActionManager);

                continue;
            }

            tankActionManager.Initialize();
        }

        PlayerMoveController moveController = playerManager.GetComponent<PlayerMoveController>();

        moveController.playerID = 1;

		// With two or more tanks and two players, tank 0 fires only the support weapon and tank 1
		// fires basic and secondary. Otherwise player 1's tank fires all three.
		if (allTanks.Length > 1 && numberOfPlayers > 1)
		{
            allTanks[0].canShootBasicWeapon = false;
            allTanks[0].canShootSecondaryWeapon = false;
            allTanks[0].canShootSupportWeapon = true;

            allTanks[1].canShootBasicWeapon = true;
            allTanks[1].canShootSecondaryWeapon = true;
            allTanks[1].canShootSupportWeapon = false;
		}
		else if (tankActionController1 != null)
		{
            tankActionController1.canShootBasicWeapon = true;
            tankActionController1.canShootSecondaryWeapon = true;
            tankActionController1.canShootSupportWeapon = true;
        }
	}

	protected PlayerActionManager CreatePlayer(GameSetupManager gameSetupManager, int id, PlayerActionManager.PlayerScope scope)
	{
		// The call assumes InstantiatePlayer finds a prefab for this scope; on null, the next line
		// has nothing to read.
		PlayerActionManager playerInstane = gameSetupManager.InstantiatePlayer(scope, id);

        PlayerActionManager[] allPlayers = playerInstane.GetComponents<PlayerActionManager>();

        // Inventories are filled for at most numberOfPlayers components, with ids id + i. For
        // example, id 1 with two players covers ids 1 and 2.
        for (int i = 0; i < allPlayers.Length && i < numberOfPlayers; i++)
        {
            PlayerActionManager player = allPlayers[i];

            CharacterInventory inventory = CharacterInventory.InventoryForPlayerID(id + i);

            if(inventory != null)
            {
                for (int l = 0; l < startingItemsPerScope.Length; l++)
                {
                    // Only the first item list that matches the scope is used.
                    if (startingItemsPerScope[l].scope == scope)
                    {
                        inventory.SetDefaultItemsFromList(startingItemsPerScope[l].items);

                        break;
                    }
                }
            }
        }

		return playerInstane;
	}

	public void LocalizationKeyForDifficultyLevel(DifficultyLevel difficultyLevel, out string nameKey, out string descKey)
	{
		// Both keys come back empty for every difficulty level.
		nameKey = string.Empty; 
		descKey = string.Empty;
	}

    [Serializable]
    public class ItemsPerScope
    {
        public PlayerActionManager.PlayerScope scope;
        public List<ItemOnSale> items;
    }

    [Serializable]
    public class PerksByDifficulty
    {
        public DifficultyLevel difficultyLevel;
        public List<GenericPerk> perks;
    }
}
