using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Waves in the WavesArena level (a generator of two waves of blocks, the WavesManager and the waves HUD) and
    /// the IncrementalWavesArena level (a spawner and the IncrementalWavesManager).</summary>
    public class WavesTests
    {
        static UILabel Label(string name) { return GameObject.Find(name).GetComponent<UILabel>(); }

        static int Alive() { return Army.GetArmy(TeamID.BadBoys).troopsAliveList.Count; }

        [Fact]
        public void TheWavesManagerSendsTheGeneratorsWavesOnTimeAndEnds()
        {
            GameRun.Boot("WavesArena");
            WavesManager manager = WavesManager.instance;
            EnemyGenerator generator = Object.FindObjectOfType<EnemyGenerator>();
            int sent = 0;
            manager.wavesListeners += m => sent++;
            GameRun.Until(() => manager.currentWave == 1);
            Assert.Equal("1/2", Label("Count").text);
            GameRun.Until(() => manager.enemiesSent == 2, 150);
            Assert.False(manager.isNextWaveReady);
            Assert.Equal("2", Label("Seconds").text);

            GameRun.Until(() => manager.hasEnded, 250);
            Assert.Equal(2, sent);
            Assert.Equal("KILL_ALL_BEERS", Label("Title").text);
            GameRun.Until(() => generator.hasEnded, 200);
            Assert.Equal(5, manager.enemiesSent);
            Assert.Equal(5, Alive());
            Assert.Equal("5", Label("Count").text);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
