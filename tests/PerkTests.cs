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

        [Theory]
        [InlineData("Stores/ServoInputs.txt", "ServoSmasha", 200)]
        [InlineData("Stores/robothead-inputs.txt", "ServoRobotHead", 260)]
        [InlineData("Stores/manhattan-inputs.txt", "ServoManhattan", 260)]
        [InlineData("Stores/sickguy-inputs.txt", "ServoSickGuy", 460)]
        public void EachServoBoughtAtTheServoStoreHitsTheFootSoldierAndNoOneElse(string file, string servo, int frames)
        {
            // The servo store's inputs: a servo bought with the purse and the store left as the foot soldier walks in.
            GameRun.Boot("ServoShop");
            Host.Inputs inputs = GameRun.Inputs(file);
            Host.Start.Run(120, inputs);
            Damageable foe = Army.GetArmy(TeamID.BadBoys).troopsAliveList.Single().damageable;
            Servo bought = Object.FindObjectsOfType<Servo>().Single();
            Assert.Equal(servo, bought.GetType().Name);
            var hit = new System.Collections.Generic.List<Damageable>();
            bought.GetComponentInChildren<WeaponAttackTriggerer>().weapon.damageListeners += (w, d, amount) => hit.Add(d);
            Host.Start.Run(frames - 120, inputs);
            Assert.Equal("HUD(Clone)", UIStack.instance.currentUI.name);
            Assert.True(foe.isDead);
            Assert.Equal(new[] { foe }, hit.Distinct());
            PlayerActionManager player = FlowTests.Players().Single();
            Assert.Equal(40 - 10, player.money);
            if (bought is ServoSmasha) Assert.Equal(10, player.damageable.health);
            if (bought is ServoSickGuy)
            {
                // Walked after the player, on the floor behind him.
                Assert.InRange(player.transform.position.x, 5f, 7f);
                Assert.InRange(bought.transform.position.x, player.transform.position.x - 2.5f, player.transform.position.x - 1f);
                Assert.Equal(0f, bought.transform.position.y, 1);
            }
            Assert.Empty(EngineLoop.exceptions);
        }

        [Theory]
        [InlineData("Stores/manhattan-alone-inputs.txt", 200, false)]
        [InlineData("Stores/manhattan-left-inputs.txt", 340, true)]
        public void TheManhattanShootsTheFootSoldierDownByItselfOnEitherSideOfThePlayer(string file, int frames, bool passed)
        {
            // The player never shoots: the Manhattan fires at what its gun's detector sees, facing the way it moves. In the
            // second file the player has jumped over the foe, which is then on his left.
            GameRun.Boot("ServoShop");
            Host.Inputs inputs = GameRun.Inputs(file);
            Host.Start.Run(120, inputs);
            Damageable foe = Army.GetArmy(TeamID.BadBoys).troopsAliveList.Single().damageable;
            Weapon gun = Object.FindObjectsOfType<ServoManhattan>().Single().GetComponentInChildren<WeaponAttackTriggerer>().weapon;
            PlayerActionManager player = FlowTests.Players().Single();
            var hitsLeftOfPlayer = new System.Collections.Generic.List<bool>();
            gun.damageListeners += (w, d, amount) => { Assert.Same(foe, d); hitsLeftOfPlayer.Add(d.transform.position.x < player.transform.position.x); };
            Host.Start.Run(frames - 120, inputs);
            Assert.True(foe.isDead);
            Assert.Equal(foe.initialHealth, hitsLeftOfPlayer.Count);
            Assert.Equal(passed, hitsLeftOfPlayer.Last());
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void EachServoKindSpawnsOnceAndFightsOrFollowsForThePlayer()
        {
            var player = StoreTests.Spawn();
            foreach (var servo in new[] { "RobotHead", "SickGuy", "Smasha" }) PerksManager.instance.SelectPerkForPlayer(player, Resources.Load<GenericPerk>("Servos/" + servo));
            GameRun.Frames(20);
            var head = Object.FindObjectsOfType<ServoRobotHead>().Single();
            var sickGuy = Object.FindObjectsOfType<ServoSickGuy>().Single();
            var smasha = Object.FindObjectsOfType<ServoSmasha>().Single();

            // The robot head's gun is the player's once; the shot key has it charge and fire.
            var gun = head.GetComponentInChildren<WeaponAttackTriggerer>();
            Assert.Single(player.auxiliarTriggerers, t => t == gun);
            int uses = gun.weapon.clipLoader.totalUsesLeft;
            GameRun.Press(0, ActionKey.Shot);
            GameRun.Frames(30);
            Assert.True(gun.weapon.clipLoader.totalUsesLeft < uses);

            // The smasha dives onto an enemy a spawner brings in and hits it.
            var troop = Object.Instantiate(Resources.Load<GameObject>("Troops/Z_Irradiated")).GetComponent<Troop>();
            troop.transform.position = player.transform.position + Vector3.right * 4;
            troop.Initialize();
            var enemy = troop.damageable;
            int health = enemy.health;
            GameRun.Until(() => enemy.health < health, 300);
            Assert.True(Vector3.Distance(smasha.transform.position, enemy.transform.position) < 0.2f);

            // Left far behind, the sick guy teleports to the player once its vanishing and appearing are played.
            Object.Destroy(enemy.gameObject);
            player.transform.position += Vector3.left * 20;
            GameRun.Until(() => Vector3.Distance(sickGuy.transform.position, player.transform.position) < 1f, 60);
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

        /// <summary>Fires the player's shotgun once to the right at a new dummy with the given health, and lets the shot land.</summary>
        static Damageable Shoot(PlayerActionManager player, int health)
        {
            var dummy = Object.Instantiate(Resources.Load<GameObject>("Shop/Dummy")).GetComponent<Damageable>();
            dummy.ModifyHealth(health - dummy.health, null);
            Fire(player);
            return dummy;
        }

        static void Fire(PlayerActionManager player)
        {
            // The next level's player starts with its basic weapon in hand.
            if (!player.specialWeaponTriggerer.gameObject.activeInHierarchy) player.SwitchWeapons();
            ((ProjectilesWeapon)player.specialWeaponTriggerer.weapon).ShotWithDirection(0, Vector3.right);
            GameRun.Frames(10);
        }

        /// <summary>Shoots a 1-health dummy with a new one behind it; returns the health left behind.</summary>
        static int ShootThrough(PlayerActionManager player)
        {
            var behind = Object.Instantiate(Resources.Load<GameObject>("Shop/Dummy")).GetComponent<Damageable>();
            behind.transform.position += Vector3.right * 2;
            var first = Shoot(player, 1);
            Assert.True(first.isDead);
            Object.Destroy(first.gameObject);
            Object.Destroy(behind.gameObject);
            return behind.health;
        }

        static void BuyShotgun(PlayerActionManager player)
        {
            player.SetMoneyDirectly(100, false, false);
            Assert.True(Resources.Load<ItemOnSale>("Items/Shotgun").PurchaseForPlayer(player));
        }

        [Fact]
        public void MoneyPerksPayOnceForTheirLevelAndForEachHitTakenKillCoinStretchAndWhile()
        {
            int money = 10;
            AppliedAndRestored(BuyShotgun, player =>
            {
                // The 10 of the money perk were given once: the next level's player has the money it saved, no more.
                Assert.Equal(money, player.money);
                player.damageable.ReceiveDamage(new[] { new Damage { amount = 3 } }, null, TeamID.Independent, player.transform.position, null);
                Assert.Equal(money += 3, player.money);
                player.transform.position += Vector3.right * 2;
                GameRun.Frames(1);
                Assert.Equal(money += 2 * 2, player.money);
                Object.Instantiate(Resources.Load<GameObject>("Pickups/Coin")).GetComponent<MoneyItem>().AssignToPlayer(player);
                Assert.Equal(money += 2, player.money);
                Assert.True(Shoot(player, 1).isDead);
                Assert.Equal(money += 5, player.money);
                GameRun.Frames(100);
                Assert.Equal(money += 1, player.money);
                // The scene loader saves the players' data before the next level.
                UISceneLoader.willLoadListeners();
            }, ("Perks/Fortune", 1), ("Perks/Insurance", 1), ("Perks/Walker", 1), ("Perks/Magnet", 1), ("Perks/Bounty", 1), ("Perks/Allowance", 1));
        }

        [Fact]
        public void WeaponPerksActOnEachShotAndHitAndAreUndoneWithThePerk()
        {
            AppliedAndRestored(BuyShotgun, player =>
            {
                var shotgun = (ProjectilesWeapon)player.specialWeaponTriggerer.weapon;
                Assert.Equal(1.2f, shotgun.damages[0].factor, 3);
                Assert.Same(Resources.Load<GameObject>("Weapons/Bullet"), shotgun.bulletShellPrefab);
                // A batch of 2 reloads 3.
                shotgun.clipLoader.Use(4);
                shotgun.clipLoader.ReloadClip(1);
                Assert.Equal(3, shotgun.clipLoader.totalUsesLeft);

                // 1 point, doubled by rage; the vampire heals a point per point dealt; the mirror shoots back too.
                player.damageable.ModifyHealth(-5, null);
                var dummy = Shoot(player, 20);
                Assert.Equal(20 - 2, dummy.health);
                Assert.Equal(5 + 2, player.damageable.health);
                Assert.Contains(Object.FindObjectsOfType<Projectile>(), p => p.transform.position.x < player.transform.position.x);

                // A perk taken off its player takes its change off the weapons.
                Object.DestroyImmediate(player.GetComponent<DirectionalDamagePerk>());
                Assert.Equal(1f, shotgun.damages[0].factor, 3);
            }, ("GunUpgrades/DirectionalDamage", 1), ("GunUpgrades/RedHot", 1), ("GunUpgrades/ExtraReload", 1), ("GunUpgrades/Rage", 1), ("Perks/Vampire", 1), ("GunUpgrades/Mirror", 1));
        }

        [Fact]
        public void HealthDamageShotThroughAndInstaKillPerksActOnTheShotsAndAreUndoneWithThePerks()
        {
            AppliedAndRestored(BuyShotgun, player =>
            {
                // +2 damage at full health, +1 at half health.
                var shotgun = (ProjectilesWeapon)player.specialWeaponTriggerer.weapon;
                Assert.Equal(1 + 2, shotgun.damages[0].amount);
                player.damageable.ModifyHealth(-5, null);
                Assert.Equal(1 + 1, shotgun.damages[0].amount);

                // The insta kill, sure at level 2, kills what the shot goes through to (a 20-health dummy, above its threshold), whatever its health.
                Assert.Equal(0, ShootThrough(player));
                // The shot kills a 1-health dummy and goes on into the next with the damage left, when there is some.
                Object.DestroyImmediate(player.GetComponent<InstaKillPerk>());
                Assert.Equal(20 - 1, ShootThrough(player));
                Object.DestroyImmediate(player.GetComponent<IncreaseDamageWithHealthPerk>());
                Assert.Equal(1, shotgun.damages[0].amount);
                Assert.Equal(20, ShootThrough(player));
            }, ("GunUpgrades/HealthDamage", 1), ("GunUpgrades/ShotThrough", 1), ("GunUpgrades/InstaKill", 2));
        }

        [Fact]
        public void TheSpreePerkEasesTheKillingSpreeWhichAppliesItsPerksWhileItLasts()
        {
            AppliedAndRestored(BuyShotgun, player =>
            {
                // Level 1: a kill fewer, 2 s longer; while it lasts the spree applies the luck the player holds once more.
                var spree = player.GetComponentInChildren<PlayerKillingSpree>();
                Assert.Equal(10 - 1, spree.enemiesToEnable);
                Assert.Equal(8f + 2f, spree.secondsEnabled, 3);
                float Chance() => LootManager.instance.itemProbabilities[0].probability;
                Assert.Equal(0.25f * 1.5f, Chance(), 3);
                for (int i = 0; i < 9; i++) Object.Destroy(Shoot(player, 1).gameObject);
                Assert.True(spree.isSpreeEnabled);
                Assert.Equal(0.25f * 1.5f * 1.5f, Chance(), 3);
                GameRun.Until(() => !spree.isSpreeEnabled, 2000);
                Assert.Equal(0.25f * 1.5f, Chance(), 3);
            }, ("Perks/SpreeBoost", 1), ("Perks/Luck", 1));
        }

        [Fact]
        public void MovementAndMiscPerksChangeSpeedDefenceFallLootAndLives()
        {
            int lives = 0;
            AppliedAndRestored(player => lives = CharacterDataManager.instance.LivesLeft(), player =>
            {
                // The combined perk at level 2 gives its parts level 2 on the player's own copies: speed x1.5, a quarter of damage off per level.
                Assert.Equal(5f * 1.5f, player.moveController.maxSpeed, 3);
                Assert.Equal(0.5f, player.GetComponents<DR_ReduceDamageRatio>().Sum(r => r.ratio), 3);
                Assert.Equal(0, Resources.Load<GenericPerk>("Perks/Combo").GetComponentInChildren<SpeedIncrementPerk>().currentLevel);
                Assert.True(player.moveController.canHitFall);
                Assert.Single(player.auxiliarTriggerers);
                Assert.Equal(0.25f * 1.5f, LootManager.instance.itemProbabilities[0].probability, 3);
                // The extra life is given once, not again for the next level's player.
                Assert.Equal(lives + 1, CharacterDataManager.instance.LivesLeft());
                player.damageable.ModifyHealth(-5, null);
                player.transform.position += Vector3.right * 2;
                GameRun.Frames(1);
                Assert.Equal(5 + 2, player.damageable.health);
            }, ("Perks/Combo", 2), ("Perks/HitFall", 1), ("Perks/Luck", 1), ("DefaultPerks/ExtraLife", 1), ("Perks/Mileage", 1));
        }

        [Fact]
        public void PickRangeSlowdownAndRecoverPerksWidenThePickerSlowTheEnemiesAndHealOnTheAttackersDeath()
        {
            AppliedAndRestored(BuyShotgun, player =>
            {
                // The picker reaches 1.6 times as far: a coin beyond the body's reach is picked.
                Assert.Equal(1.6f, player.transform.Find("Picker").localScale.x, 3);
                int money = player.money;
                var coin = Object.Instantiate(Resources.Load<GameObject>("Pickups/Coin"));
                coin.transform.position = player.transform.position + Vector3.right * 1.2f;
                GameRun.Frames(30);
                Assert.Equal(money + 1, player.money);

                // Two levels of slowdown, a tenth each.
                Assert.Equal(0.8f, Army.GetOpposingArmy(player.army).timeScale, 3);

                // Hit for 4 by a foe the player then kills while invincible: half the hit comes back, rounded up.
                var foe = Object.Instantiate(Resources.Load<GameObject>("Shop/Dummy")).GetComponent<Damageable>();
                foe.ModifyHealth(1 - foe.health, null);
                player.damageable.ReceiveDamage(new[] { new Damage { amount = 4 } }, null, TeamID.Independent, player.transform.position, foe.transform);
                Assert.Equal(10 - 4, player.damageable.health);
                Fire(player);
                Assert.True(foe.isDead);
                Assert.Equal(10 - 4 + 2, player.damageable.health);
            }, ("Perks/PickRange", 1), ("Perks/Slowdown", 2), ("Perks/Invincible", 1), ("Perks/Recover", 1));
        }

        [Fact]
        public void DefencePerksSoftenAHitGuardAfterItAndHealOverTime()
        {
            AppliedAndRestored(null, player =>
            {
                // Armor at level 2 takes 4 off a hit (each level-up added its full level on top), each of the two plates 1.
                Assert.Equal(4, player.GetComponents<DR_ReduceDamageAbs>().Sum(r => r.amountReduced));
                Assert.Equal(2, player.GetComponentsInChildren<DR_ReduceDamageAbs>().Count(r => r.name.StartsWith("Plate")));
                Assert.Equal(1f, player.GetComponent<DR_ImmuneFlip>().avoidChance);
                var damageable = player.damageable;
                damageable.ReceiveDamage(new[] { new Damage { amount = 8 } }, null, TeamID.Independent, player.transform.position, null);
                Assert.Equal(10 - 2, damageable.health);
                Assert.Equal(2f + 0.75f, player.GetComponent<DR_TemporaryInvincible>().invincibilityTime, 3);
                damageable.ReceiveDamage(new[] { new Damage { amount = 8 } }, null, TeamID.Independent, player.transform.position, null);
                Assert.Equal(8, damageable.health);
                GameRun.Frames(60);
                Assert.Equal(9, damageable.health);
            }, ("Perks/Armor", 2), ("Perks/Spikes", 2), ("Perks/Flip", 1), ("Perks/Invincible", 2), ("Perks/Regeneration", 1));
        }

        [Fact]
        public void ALevelUpsCardIsPickedByThePlayersStickAndSubmitAndThePlayerWalksOn()
        {
            GameRun.Boot("PlayerLevel");
            GameRun.Click("Single");
            GameRun.Frames(5);
            var player = FlowTests.Players()[0];
            Rewired.ReInput.SetAxis(0, 0, 1); // into the purse of 70
            GameRun.Until(() => player.currentLevel == 1, 100);
            Rewired.ReInput.SetAxis(0, 0, 0);
            Assert.True(PauseInGame.isPaused);
            UIMenuController panel = Object.FindObjectOfType<UIMenuController>();
            GameRun.Until(() => !panel.stopInteraction, 200); // the cards shown one by one
            var cards = Object.FindObjectsOfType<PerkUI>();
            Assert.Equal(3, cards.Length);
            Assert.All(cards, card => Assert.Equal(card.perk.descriptiveName, card.nameLabel.text));

            var first = panel.selected;
            UITests.Move(1, 0);
            Assert.NotSame(first, panel.selected);
            var perks = cards.Select(card => card.perk).ToArray();
            var chosen = ((PerkUI)panel.selected).perk;
            GameRun.Press(0, ActionKey.MenuSubmit);
            GameRun.Frames(10);
            Assert.All(perks, perk => Assert.Equal(perk == chosen ? 1 : 0, PerksManager.instance.PerkLevelForPlayer(perk, player.playerID)));
            Assert.Equal("HUD(Clone)", UIStack.instance.currentUI.name);
            Assert.False(PauseInGame.isPaused);
            float x = player.transform.position.x;
            Rewired.ReInput.SetAxis(0, 0, -1);
            GameRun.Frames(40);
            Assert.True(player.transform.position.x < x - 1f);
            Assert.Empty(EngineLoop.exceptions);
        }

        static void NextSession()
        {
            GameSessionManager.instance.StartNewSession(GameMode.Single, "Level_Tank");
            GameRun.Until(() => UISceneLoader.current.state == UISceneLoader.State.WAITING_INPUT);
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
