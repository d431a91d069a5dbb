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
            Object.FindObjectOfType<Store>().ItemsOnSale().Single(i => i.name == "Shotgun").PurchaseForPlayer(player, true);  // for the ammo to reload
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
            // The store raises the price of ammo by half at each sale.
            Assert.Equal(30, rows[0].item.GetCostForPlayerID(1));
            Assert.Equal("20", rows[0].costLabel.text);
            GameRun.Until(() => rows[0].costLabel.text == "30", 50); // the row's purchase animation ends and shows it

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

            // A sale halves the supplies, on top of what was set before.
            var sale = Object.Instantiate(Resources.Load<GameObject>("Stores/Sale")).GetComponent<ModifyItemCategoryCost>();
            sale.ApplyCost();
            sale.ApplyCost();
            Assert.Equal(8, rows[1].item.GetCostForPlayerID(1)); // 30 × ½ × ½, rounded
            // Closed, the store gives the controls back to the game (an open one would leave them to the next boot).
            Object.Destroy(UIStack.instance.currentUI);
            GameRun.Frames(1);
            Assert.Empty(EngineLoop.exceptions);
        }
    
        [Fact]
        public void AmmoIsNotSoldToAPlayerWithNeitherASecondaryNorASupportWeapon()
        {
            GameRun.Boot("StoreFront");
            GameRun.Click("Single");
            GameRun.Frames(30);
            var player = PlayerActionManager.GetPlayerForID(1);
            Assert.Equal(40, player.totalMoney);  // the purse at the spawn point
            Press(ActionKey.Use);
            Press(ActionKey.MenuSubmit);
            GameRun.Click("Buy");
            Assert.Equal(40, player.totalMoney);
            Assert.Equal("PURCHASE_FAIL", Object.FindObjectOfType<InventoryOnSaleUI>().descriptionLabel.text);
            Object.Destroy(UIStack.instance.currentUI);  // closed, as the test above closes it
            GameRun.Frames(1);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheStoreIsLeftFromItsExitRowAndThePlayerWalksOn()
        {
            GameRun.Boot("StoreFront");
            GameRun.Click("Single");
            GameRun.Frames(28);
            var player = FlowTests.Players()[0];
            Press(ActionKey.Use);
            Assert.NotNull(UIStack.instance.currentUI.GetComponent<StoreUI>());
            UITests.Move(0, 1); // from the first row up to the exit, the last
            Press(ActionKey.MenuBack);
            Assert.Equal("HUD(Clone)", UIStack.instance.currentUI.name);

            float x = player.transform.position.x;
            Rewired.ReInput.SetAxis(0, 0, 1);
            GameRun.Frames(20);
            Assert.True(player.transform.position.x > x + 1f);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void AnUpgradeBoughtToItsUnlockedLevelLeavesThePageAndTheCursorStaysInPlace()
        {
            var player = Spawn();
            player.SetMoneyDirectly(1000, false, false);
            var page = UIStack.instance.PushUI(Resources.Load<GameObject>("Stores/Upgrades")).GetComponent<WeaponUpgradeInventorySaleUI>();
            page.playerInventory = CharacterInventory.InventoryForPlayerID(1);
            var perks = new[] { "Toughness", "Armor", "Luck" }.Select(n => Resources.Load<GenericPerk>("Perks/" + n)).ToList();
            page.ShowUpgrades(perks.Select(p => new Pair<GenericPerk, int>(p, 1)).ToList());
            GameRun.Frames(2);
            string Names() => string.Join(",", page.grid.GetComponentsInChildren<PerkItemOnSaleUI>().Select(r => r.nameLabel.text));
            Assert.Equal("PERK_TOUGHNESS,PERK_ARMOR,PERK_LUCK", Names());

            // Armor, in the middle, is bought to its unlocked level: the cursor stays on the second row, now Luck.
            page.ItemSelected(page.grid.GetComponentsInChildren<PerkItemOnSaleUI>()[1]);
            page.TryPurchase();
            Assert.Equal(1, PerksManager.instance.PerkLevelForPlayer(perks[1], 1));
            Assert.Equal("PERK_TOUGHNESS,PERK_LUCK", Names());
            Assert.Same(perks[2], ((PerkItemOnSale)page.selectedItem).perk);
            // The last row bought, the cursor moves up to the new last row.
            page.TryPurchase();
            Assert.Equal("PERK_TOUGHNESS", Names());
            Assert.Same(perks[0], ((PerkItemOnSale)page.selectedItem).perk);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void MoneyLevelAndTheHealthOfEachScopeAreKeptThroughTheGamesSceneLoadsAndTheMissionHealSkipsTheVehicle()
        {
            MissionTests.StartOnTheMap();
            var data = CharacterDataManager.instance;
            var tank = FlowTests.Players()[0];
            tank.SetMoneyDirectly(77, false, false);
            tank.xp = 5;
            tank.damageable.ModifyHealth(-3, null);
            int tankHealth = tank.damageable.health;

            // Into the mission: the character keeps the vehicle's money and xp, and has its own scope's health.
            GameRun.Press(0, ActionKey.Use);
            GameRun.Press(0, ActionKey.MenuSubmit);
            MissionTests.PassLoader("Mission_DefendSupplies");
            GameRun.Frames(30);
            GameRun.Press(Rewired.ReInput.SystemPlayerId, ActionKey.MenuBack); // the mission's instructions
            var hero = FlowTests.Players()[0];
            Assert.Same(data, CharacterDataManager.instance);
            Assert.Equal(77, hero.money);
            Assert.Equal(5, hero.xp);
            Assert.Equal(hero.damageable.initialHealth, hero.damageable.health);
            hero.SetMoneyDirectly(50, false, false);
            hero.damageable.ModifyHealth(-2, null);
            // The mission-start heal, taken in a started mission, heals at once; the vehicle level gets none.
            PerksManager.instance.SelectPerkForPlayer(hero, Resources.Load<GenericPerk>("Perks/Refresh"));
            Assert.Equal(hero.damageable.initialHealth - 2 + 1, hero.damageable.health);

            // Back on the map: the money spent in the mission, the vehicle's own health.
            LevelManager.instance.OnGameEnded(LevelManager.CompletionType.SUCCESS);
            LevelManager.instance.OnExitReached();
            MissionManager.instance.LoadNextLevel();
            MissionTests.PassLoader("Level_Tank");
            tank = FlowTests.Players()[0];
            Assert.Equal(50, tank.money);
            Assert.Equal(tankHealth, tank.damageable.health);
            Assert.Empty(EngineLoop.exceptions);
        }
}
}
