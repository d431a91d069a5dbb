using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class PerkTests
    {
        [Fact]
        public void APerkLevelsUpOnOneInstanceAndIsRestoredOnThePlayerAfterASceneLoad()
        {
            var player = StoreTests.Spawn();
            var perks = PerksManager.instance;
            var toughness = Resources.Load<GenericPerk>("Perks/Toughness");
            Assert.Same(toughness, perks.GetPerkFromID(toughness.ID));

            perks.SelectPerkForPlayer(player, toughness);
            perks.SelectPerkForPlayer(player, toughness);
            Assert.Equal(2, perks.PerkLevelForPlayer(toughness, 1));
            Assert.Equal(50, player.damageable.initialHealth);
            Assert.Single(player.GetComponentsInChildren<HealthIncrementPerk>());
            Assert.Equal(0, toughness.currentLevel);

            // A new scene and a new player: the stored level is put back on it.
            var next = StoreTests.Spawn(false);
            Assert.Equal(50, next.damageable.initialHealth);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void AServoPerkSpawnsAManhattanThatArmsAndFollowsThePlayer()
        {
            var player = StoreTests.Spawn();
            var servoPerk = Resources.Load<GenericPerk>("Servos/Manhattan");
            PerksManager.instance.SelectPerkForPlayer(player, servoPerk);
            GameRun.Frames(50);

            var servo = Object.FindObjectsOfType<ServoManhattan>().Single();
            Assert.Same(player, servo.player);
            Assert.Contains(servo.GetComponentInChildren<WeaponAttackTriggerer>(), player.auxiliarTriggerers);
            Assert.True(Vector3.Distance(servo.transform.position, player.transform.position) < 3f);
            Assert.Empty(EngineLoop.exceptions);
        }

        /// <summary>Selects each perk the given number of times on a fresh store player, checks its effect, then checks it
        /// again on the player the next scene spawns, where the manager restores the stored levels.</summary>
        static void AppliedAndRestored(System.Action<PlayerActionManager> buy, System.Action<PlayerActionManager> check, params (string path, int times)[] perks)
        {
            var player = StoreTests.Spawn();
            buy?.Invoke(player);
            foreach (var (path, times) in perks)
            {
                for (int i = 0; i < times; i++) PerksManager.instance.SelectPerkForPlayer(player, Resources.Load<GenericPerk>(path));
            }
            check(player);
            check(StoreTests.Spawn(false));
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void WeaponModifierPerksChangeTheWeaponsOnceForTheirLevel()
        {
            AppliedAndRestored(player =>
            {
                player.SetMoneyDirectly(100, false, false);
                Assert.True(Resources.Load<ItemOnSale>("Items/Shotgun").PurchaseForPlayer(player));
            }, player =>
            {
                // A level-up reuses the copy the perk attached: level 2 of +2 damage is +4, not 2 + 4.
                Assert.Single(player.GetComponents<DamageModifierPerk>());
                var shotgun = (ProjectilesWeapon)player.specialWeaponTriggerer.weapon;
                Assert.Equal(1 + 4, shotgun.damages[0].amount);
                Assert.Equal(0.2f, shotgun.scatter, 3);
                var critic = shotgun.GetComponent<WeaponAddCriticDamage>();
                Assert.Equal(0.025f + 0.2f, critic.rate, 3);
                Assert.Equal(10f, critic.factor, 3);
            }, ("GunUpgrades/Damage", 2), ("GunUpgrades/Scatter", 2), ("GunUpgrades/Critic", 1));
        }

        [Fact]
        public void DefencePerksSoftenAHitGuardAfterItAndHealOverTime()
        {
            AppliedAndRestored(null, player =>
            {
                var damageable = player.damageable;
                damageable.ReceiveDamage(new[] { new Damage { amount = 5 } }, null, TeamID.Independent, player.transform.position, null);
                Assert.Equal(10 - 3, damageable.health);
                Assert.Equal(2f + 0.75f, player.GetComponent<DR_TemporaryInvincible>().invincibilityTime, 3);
                damageable.ReceiveDamage(new[] { new Damage { amount = 5 } }, null, TeamID.Independent, player.transform.position, null);
                Assert.Equal(7, damageable.health);
                GameRun.Frames(60);
                Assert.Equal(8, damageable.health);
            }, ("Perks/Armor", 1), ("Perks/Invincible", 2), ("Perks/Regeneration", 1));
        }

        [Fact]
        public void ALevelUpOffersPerkCardsAndTheChosenCardGrantsItsPerk()
        {
            var player = StoreTests.Spawn();
            player.xp = player.xpNextLevel;
            GameRun.Frames(2);

            Assert.Equal(1, player.currentLevel);
            var cards = Object.FindObjectsOfType<PerkUI>();
            Assert.Equal(3, cards.Length);
            Assert.All(cards, card => Assert.Equal(card.perk.descriptiveName, card.nameLabel.text));
            var chosen = cards[1].perk;
            cards[1].Submit();
            GameRun.Frames(10);
            Assert.Equal(1, PerksManager.instance.PerkLevelForPlayer(chosen, player.playerID));
            Assert.Equal(0, PerksManager.instance.PerkLevelForPlayer(cards[0].perk, player.playerID));
            // Later picks of the same player are not granted.
            cards[0].Submit();
            Assert.Equal(0, PerksManager.instance.PerkLevelForPlayer(cards[0].perk, player.playerID));
            Assert.Empty(EngineLoop.exceptions);
        }

        static void NextSession()
        {
            GameSessionManager.instance.StartNewSession(GameMode.Single, "Level_Tank");
            GameRun.Frames(5);
            Rewired.ReInput.SetButton(0, (int)ActionKey.MenuSubmit, true);
            GameRun.Until(() => FlowTests.Players().Length > 0);
            Rewired.ReInput.SetButton(0, (int)ActionKey.MenuSubmit, false);
        }

        [Fact]
        public void ASkillPerkOfTheEndedSessionIsOfferedAndTheChosenOneGrantedOnTheNextJoin()
        {
            GameRun.Boot();
            FlowTests.StartSession("Single");
            var toughness = Resources.Load<GenericPerk>("Perks/Toughness");
            PerksManager.instance.SelectPerkForPlayer(FlowTests.Players()[0], toughness);
            GameSessionManager.instance.EndCurrentSession();

            // The next session's level shows the screen; the chosen perk is granted when a player joins again.
            NextSession();
            UIStack.instance.PushUI(Resources.Load<GameObject>("Shop/PreviousPerks"));
            GameRun.Frames(2);
            var card = Assert.Single(Object.FindObjectsOfType<PerkUI>());
            Assert.Same(toughness, card.perk);
            card.Submit();
            int level = PerksManager.instance.PerkLevelForPlayer(toughness, 1);
            GameSessionManager.instance.EndCurrentSession();
            NextSession();
            Assert.Equal(level + 1, PerksManager.instance.PerkLevelForPlayer(toughness, 1));
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
