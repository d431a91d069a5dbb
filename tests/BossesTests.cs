using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Bosses in the BossArena level: the stand-in player, a BossCodeSpawner that creates BloodyBob when the
    /// level starts, BossProgressionUpdate and the TroopDeathSequence that follows every boss created.</summary>
    public class BossesTests
    {
        [Fact]
        public void BloodyBobIsCreatedAtTheStartCallsAndHealsAndHisDeathRunsTheSequenceOnce()
        {
            GameRun.Boot("BossArena");
            BloodyBob bob = null;
            GameRun.Until(() => (bob = Object.FindObjectsOfType<BloodyBob>().FirstOrDefault(b => b.gameObject.activeInHierarchy)) != null, 50);
            Assert.Same(bob, Army.GetArmy(TeamID.BadBoys).troopsAliveList.Single());
            bob.damageable.ReceiveDamage(new[] { new Damage { amount = 10 } }, null, TeamID.Player1, null);
            GameRun.Until(() => bob.troopState == TroopState.ChargingAttack, 400);
            GameRun.Until(() => bob.troopState != TroopState.ChargingAttack, 100);
            Assert.Equal(35, bob.damageable.health);

            int defeated = 0;
            Troop.defeatedListeners += t => defeated++;
            bob.damageable.ReceiveDamage(new[] { new Damage { amount = 40 } }, null, TeamID.Player1, null);
            GameRun.Frames(5);
            Troop.defeatedListeners = null;
            Assert.Equal(1, defeated);
            Assert.False(bob.gameObject.activeSelf);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
