using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>Boot, game session, mode and player spawn (J01–J03).</summary>
    public class FlowTests
    {
        [Fact]
        public void BootBringsUpTheManagersAndRunsFrames()
        {
            GameRun.Boot();
            GameRun.Frames(20);

            Assert.True(GameSessionManager.instanceAvailable);
            Assert.True(TroopManager.instanceAvailable);
            Assert.True(MissionManager.instanceAvailable);
            Assert.Equal(GameSessionManager.SessionState.Uninitialized, GameSessionManager.instance.state);
            Assert.NotNull(GameSessionManager.instance.sessionData);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheSingleButtonStartsASessionAndSpawnsTheVehicleAtASpawnPoint()
        {
            GameRun.Boot();
            GameRun.Click("Single");
            GameRun.Until(() => PlayerActionManager.GetPlayers().Length > 0);
            GameRun.Frames(10);

            Assert.Equal("Level_Tank", SceneManager.GetActiveScene().name);
            Assert.Equal(GameSessionManager.SessionState.Started, GameSessionManager.instance.state);
            Assert.True(GameSetupManager.instance.IsPlayingSingleGame());
            PlayerActionManager player = Assert.Single(PlayerActionManager.GetPlayers());
            Assert.IsType<TankActionManager>(player);
            Assert.Equal(1, player.playerID);
            Assert.Contains(player.transform.position, new[] { new Vector3(0, 0, 0), new Vector3(2, 0, 0) });
            Assert.NotNull(player.userInput);
            Assert.NotNull(player.basicWeaponTriggerer);
            Assert.Same(player, player.inventory.player);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
