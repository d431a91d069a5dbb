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
    
        static void Press(ActionKey key)
        {
            Rewired.ReInput.SetButton(0, (int)key, true);
            GameRun.Frames(3);
            Rewired.ReInput.SetButton(0, (int)key, false);
            GameRun.Frames(30);
        }

        [Fact]
        public void UsingTheStoreEntranceOpensTheStoreWhereThePlayerBuysAndIsShownWhatHeCantAfford()
        {
            var player = Spawn();
            player.SetMoneyDirectly(40, false, false);
            player.damageable.ModifyHealth(-8, null);
            GameRun.Frames(30);
            Press(ActionKey.Use);
            var page = Object.FindObjectOfType<InventoryOnSaleUI>();
            var rows = page.grid.GetComponentsInChildren<ItemOnSaleUI>();
            Assert.Equal(new[] { "ITEM_AMMO:20", "ITEM_REPAIR:30" }, rows.Select(r => r.nameLabel.text + ":" + r.costLabel.text));

            // The selected row opens the purchase form; its button buys.
            Press(ActionKey.MenuSubmit);
            Assert.Equal("20", Object.FindObjectOfType<StorePurchaseSubmenu>().GetComponentInChildren<UILabel>().text);
            GameRun.Click("Buy");
            Assert.Equal(20, player.totalMoney);
            Assert.Equal("PURCHASE_SUCCESS", page.descriptionLabel.text);
            Assert.True(rows[0].animator.GetBool(ItemOnSaleUI.hashed_B_Success));

            // Repair costs 30: its row plays the failed purchase.
            Rewired.ReInput.SetAxis(0, 11, -1);
            GameRun.Frames(2);
            Rewired.ReInput.SetAxis(0, 11, 0);
            GameRun.Frames(2);
            Assert.Same(rows[1], page.selectedItemUI);
            Press(ActionKey.MenuSubmit);
            Assert.False(rows[1].animator.GetBool(ItemOnSaleUI.hashed_B_Success));
            Assert.Equal(20, player.totalMoney);
            Assert.Equal(2, player.damageable.health);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
