using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Troops, damage and pickups in the TroopArena test level: a floor, the loot manager, a stand-in player
    /// (a PlayerActionManager with its Damageable and move controller, both left disabled) and a spawner kept
    /// topped up by a TroopRespawner.</summary>
    public class TroopsTests
    {
        static Troop FirstTroop() { return Army.GetArmy(TeamID.BadBoys).troopsAliveList.FirstOrDefault(); }

        static PlayerActionManager Player() { return PlayerActionManager.GetPlayers().Single(p => p != null); }

        static Damage[] Hit(int amount, DamageType type = DamageType.Normal) { return new[] { new Damage { amount = amount, type = type } }; }

        [Fact]
        public void ASpawnedTroopHitsThePlayerDiesToHisBlowDropsLootThatHePicksAndIsReplaced()
        {
            GameRun.Boot("TroopArena");
            Random.InitState(1);
            PlayerActionManager player = Player();
            GameRun.Until(() => FirstTroop() != null);
            Troop troop = FirstTroop();
            Assert.Equal(TroopType.Z_Irradiated, troop.type);

            GameRun.Until(() => player.damageable.health < 10, 400);
            int created = TroopManager.instance.troopsCreated;

            Assert.Equal(3, troop.damageable.ReceiveDamage(Hit(5), null, TeamID.Player1, player.transform));
            GameRun.Until(() => player.money == 6, 300);

            GameRun.Until(() => FirstTroop() != null);
            Assert.Same(troop, FirstTroop());
            Assert.Equal(created + 1, TroopManager.instance.troopsCreated);
            Assert.Equal(3, troop.damageable.health);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void PickupsFlyToThePlayerAndAreGivenOnce()
        {
            GameRun.Boot("TroopArena");
            PlayerActionManager player = Player();
            player.damageable.ReceiveDamage(Hit(5), null, TeamID.BadBoys, null);
            int picked = 0;
            PickableItem.pickedListeners += (players, item) => picked++;
            var health = Object.Instantiate(Resources.Load<GameObject>("Pickups/HealthItem"));
            health.transform.position = player.transform.position + new Vector3(0.5f, 0.5f, 0);
            var coin = Object.Instantiate(Resources.Load<GameObject>("Pickups/Coin5"));
            coin.transform.position = player.transform.position + new Vector3(-0.5f, 0.5f, 0);

            GameRun.Frames(60);
            PickableItem.pickedListeners = null;
            Assert.Equal(7, player.damageable.health);
            Assert.Equal(5, player.money);
            Assert.Equal(2, picked);
            Assert.True(health == null && coin == null);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void DamageIsFilteredByTeamReducedByReactorsClampedAndDeathIsTold()
        {
            GameRun.Boot("TroopArena");
            var body = new GameObject("Body");
            var damageable = body.AddComponent<Damageable>();
            damageable.destroyOnDeath = false;
            var armour = body.AddComponent<DR_ReduceDamageAbs>();
            armour.defenseType = DamageType.Normal;
            armour.amountReduced = 1;
            armour.AttachReactorToDamageable(damageable);
            int deaths = 0, reported = 0;
            damageable.listeners += d => deaths++;
            damageable.listenersDamage += (d, amount, p, dir) => reported += amount;

            Assert.Equal(0, damageable.ReceiveDamage(Hit(3), null, TeamID.BadBoys, null));
            Assert.Equal(2, damageable.ReceiveDamage(Hit(3), null, TeamID.Player1, null));
            Assert.Equal(1, damageable.health);
            damageable.ModifyHealth(10, null);
            Assert.Equal(3, damageable.health);
            Assert.Equal(3, damageable.ReceiveDamage(Hit(9), null, TeamID.Player1, null));
            damageable.ForceDeath();
            Assert.True(damageable.isDead);
            Assert.Equal(1, deaths);

            var player = new GameObject("Other player").AddComponent<Damageable>();
            player.teamID = TeamID.Player2;
            Assert.Equal(0, player.ReceiveDamage(Hit(1), null, TeamID.Player1, null));
            player.listeners += d => deaths++;
            player.ForceDeath(null, false);
            Assert.True(player.isDead);
            Assert.Equal(1, deaths);
            Assert.Equal(2 - 2 + 3, reported);
        }

        [Fact]
        public void AHitboxForwardsToItsMainBodyAndDiesWithIt()
        {
            GameRun.Boot("TroopArena");
            var main = new GameObject("Main").AddComponent<Damageable>();
            main.destroyOnDeath = false;
            var box = new GameObject("Hitbox").AddComponent<DamageableDelegated>();
            box.mainDamageable = main;
            box.destroyOnDeath = false;
            int boxDeaths = 0;
            box.listeners += d => boxDeaths++;
            GameRun.Frames(1);

            box.ReceiveDamage(Hit(2), null, TeamID.Player1, Vector3.zero, null);
            Assert.Equal(1, main.health);
            Assert.Equal(1, box.health);
            box.ReceiveDamage(Hit(2), null, TeamID.Player1, Vector3.zero, null);
            Assert.True(main.isDead);
            Assert.Equal(1, boxDeaths);
        }

        [Fact]
        public void TheCatalogueHandsOutPooledTroopsAndTakesThemBack()
        {
            GameRun.Boot("TroopArena");
            TroopManager manager = TroopManager.instance;
            Assert.Equal(new[] { TroopType.Z_Irradiated }, manager.GetTroopsTypeByLevel(3).ToArray());
            Assert.Empty(manager.GetTroopsTypeByLevel(6));
            Assert.Equal(new[] { TroopType.R_CircularSaw }, manager.GetTroopsTypeByLevel(4, true).ToArray());

            var spawner = Object.FindObjectOfType<TroopSpawner>();
            spawner.SetMinMaxTroopLevel(1, 3);
            Troop troop = spawner.CreateRandomTroopWithLevel(1, 3);
            Assert.NotNull(troop);
            Assert.True(troop.gameObject.activeSelf);
            Assert.Equal(Army.GetArmy(TeamID.BadBoys), troop.army);
            Assert.Null(spawner.CreateRandomTroopWithLevel(4, 5));

            int defeated = manager.troopsDefeated;
            manager.DestroyTroop(troop, 0f);
            Assert.Equal(defeated + 1, manager.troopsDefeated);
            Assert.False(troop.gameObject.activeSelf);
            Troop again;
            Assert.Equal(TroopManager.TroopConstructionResult.OK, manager.ConstructTroop(TroopType.Z_Irradiated, out again));
            Assert.Same(troop, again);
        }

        [Fact]
        public void TheSawCutsWhateverTouchesItWithoutEverMoving()
        {
            GameRun.Boot("TroopArena");
            var spawner = Object.FindObjectOfType<TroopSpawner>();
            GameRun.Frames(2);
            Troop saw = spawner.CreateTroop(TroopType.R_CircularSaw);
            var victim = new GameObject("Victim");
            victim.transform.position = spawner.transform.position + new Vector3(0.5f, 0, 0);
            victim.AddComponent<BoxCollider2D>();
            var body = victim.AddComponent<Damageable>();
            body.teamID = TeamID.Player1;
            body.initialHealth = 4;
            body.destroyOnDeath = false;

            GameRun.Until(() => body.isDead, 200);
            Assert.Equal(spawner.transform.position, saw.transform.position);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
