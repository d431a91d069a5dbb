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
    }
}
