/*
 * Xunit tests of the two wave managers, driven by letting frames pass and by the player's shots,
 * and read back through the manager's counters and the waves HUD labels. Label reads a UILabel by
 * object name. Alive counts living BadBoys troops. ShootAll fires until that count is zero.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Waves in the WavesArena level (a generator of two waves of blocks, the WavesManager and the waves HUD) and
    /// the IncrementalWavesArena level (a spawner and the IncrementalWavesManager), the player spawned by the levels'
    /// single-player choice.</summary>
    public class WavesTests
    {
        static UILabel Label(string name) { return GameObject.Find(name).GetComponent<UILabel>(); }

        /// <summary>The player, turned to the spawner, shoots until no troop is left.</summary>
        static void ShootAll()
        {
            // At most 40 shots, four frames apart, stopping early once no troop is alive.
            for (int shot = 0; shot < 40 && Alive() > 0; shot++)
            {
                GameRun.Press(0, ActionKey.Shot);
                GameRun.Frames(4);
            }
            // Fails if 40 shots did not kill every troop.
            Assert.Equal(0, Alive());
        }

        static int Alive() { return Army.GetArmy(TeamID.BadBoys).troopsAliveList.Count; }

        [Fact]
        public void TheWavesManagerSendsTheGeneratorsWavesOnTimeAndEnds()
        {
            EnemiesTests.Play("WavesArena");
            WavesManager manager = WavesManager.instance;
            EnemyGenerator generator = Object.FindObjectOfType<EnemyGenerator>();
            GameRun.Until(() => manager.currentWave == 1);
            // In wave 1 of 2 the count label reads "1/2".
            Assert.Equal("1/2", Label("Count").text);
            GameRun.Until(() => manager.enemiesSent == 2, 150);
            // After two enemies the next wave is not ready yet, and the countdown label shows 2
            // seconds.
            Assert.False(manager.isNextWaveReady);
            Assert.Equal("2", Label("Seconds").text);

            GameRun.Until(() => manager.hasEnded, 250);
            Assert.Equal(2, manager.currentWave);
            Assert.Equal("KILL_ALL_BEERS", Label("Title").text);
            // The generator ends after the manager does; with no shots, all 5 enemies sent are
            // still alive and the count label shows them.
            GameRun.Until(() => generator.hasEnded, 200);
            Assert.Equal(5, manager.enemiesSent);
            Assert.Equal(5, Alive());
            Assert.Equal("5", Label("Count").text);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void IncrementalWavesGrowWaitForTheLastWavesTroopsAndEndOnceTheyAreKilled()
        {
            EnemiesTests.Play("IncrementalWavesArena");
            var manager = (IncrementalWavesManager)WavesManager.instance;
            int ended = 0;
            // Counts only notifications sent after the manager has ended.
            manager.wavesListeners += m => { if (m.hasEnded) ended++; };
            // A short push left turns the player to face the spawner before shooting.
            Rewired.ReInput.SetAxis(0, 0, -0.2f);
            GameRun.Frames(2);
            Rewired.ReInput.SetAxis(0, 0, 0);
            GameRun.Until(() => manager.enemiesSent == 1, 200);
            Assert.Equal("1/3", Label("Count").text);
            ShootAll();
            // The second wave is done once 3 enemies are sent and no troop is still being sent.
            GameRun.Until(() => manager.enemiesSent == 3 && !manager.isSendingTroops, 200);
            ShootAll();
            GameRun.Frames(2);
            Assert.True(manager.hasReachedLastWave);
            // Reaching the last wave does not end the manager; it waits until that wave's troops
            // are killed.
            Assert.False(manager.hasEnded);
            GameRun.Until(() => manager.enemiesSent == 6, 300);
            Assert.Equal(0, ended);
            ShootAll();
            // Killing the last wave's 3 troops ends it, and the ended notification comes exactly
            // once.
            GameRun.Until(() => ended == 1, 50);
            Assert.True(manager.hasEnded);
            Assert.Equal(1, ended);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
