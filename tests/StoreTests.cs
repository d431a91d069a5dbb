using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StoreTests
    {
        /// <summary>Loads the store scene (booting first unless asked not to) and sets up the single-player level as a
        /// loaded mission level does: the session's player with its starting pistol at the room's spawn point.</summary>
        internal static PlayerActionManager Spawn(bool boot = true)
        {
            if (boot) GameRun.Boot();
            UnityEngine.SceneManagement.SceneManager.LoadScene("Shop");
            GameRun.Frames(1);
            GameSetupManager.instance.Initialize();
            GameRun.Frames(2);
            return PlayerActionManager.GetPlayers().Single(p => p != null);
        }

        [Fact]
        public void TheStoreSellsEachKindOfItemAtItsPriceAndRefusesWhatThePlayerCantAfford()
        {
            var player = Spawn();
            var items = Object.FindObjectOfType<Store>().ItemsOnSale().ToDictionary(i => i.name);
            Assert.Subset(items.Keys.ToHashSet(), new[] { "Ammo", "Repair", "Shotgun", "Toughness" }.ToHashSet());
            var inventory = CharacterInventory.InventoryForPlayerID(1);
            player.SetMoneyDirectly(200, false, false);
            player.damageable.ModifyHealth(-8, null);

            Assert.True(items["Shotgun"].PurchaseForPlayer(player));
            Assert.True(inventory.IsItemEquipped(items["Shotgun"]));
            // Ammo reloads the inventory's weapon, the original the player's copy is synced from.
            var clip = inventory.GetCurrentWeaponForRoleAndScope(WeaponItemOnSale.WeaponRole.Secondary, player.scope).weapon.clipLoader;
            clip.Use(2);
            int usesLeft = clip.totalUsesLeft;
            Assert.True(items["Ammo"].PurchaseForPlayer(player));
            Assert.True(items["Repair"].PurchaseForPlayer(player));
            Assert.Equal(7, player.damageable.health);
            Assert.Equal(200 - 100 - 20 - 30, player.totalMoney);

            // The perk costs 50 and the player has 50 left; the Upgrades page costing double, it can't be had.
            GameSessionManager.instance.ModifyCostFactorForCategory(ItemOnSale.Category.Upgrades, 2f);
            Assert.Equal(100, items["Toughness"].GetCostForPlayerID(1));
            Assert.False(items["Toughness"].PurchaseForPlayer(player));
            Assert.Equal(50, player.totalMoney);
            Assert.Equal(0, PerksManager.instance.PerkLevelForPlayer(Resources.Load<GenericPerk>("Perks/Toughness"), 1));
            GameSessionManager.instance.ModifyCostFactorForCategory(ItemOnSale.Category.Upgrades, 1f);
            Assert.True(items["Toughness"].PurchaseForPlayer(player));
            Assert.Equal(0, player.totalMoney);
            Assert.Equal(30, player.damageable.initialHealth);
            Assert.Equal(usesLeft + clip.usesPerReload, clip.totalUsesLeft);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
