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
            GameRun.Frames(5);
            Assert.Equal(UISceneLoader.State.WAITING_INPUT, UISceneLoader.current.state);
            Rewired.ReInput.SetButton(0, (int)ActionKey.MenuSubmit, true);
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
    
        [Fact]
        public void TheCooperativeChoiceSpawnsTwoCharactersWithTheirInputsAndStartingWeapons()
        {
            GameRun.Boot("FlowArena");
            GameRun.Frames(2);
            GameRun.Click("Cooperative");
            GameRun.Frames(30);

            PlayerActionManager[] players = PlayerActionManager.GetPlayers().OrderBy(p => p.playerID).ToArray();
            Assert.Equal(new[] { 1, 2 }, players.Select(p => p.playerID));
            Assert.False(GameSetupManager.instance.IsPlayingSingleGame());
            Assert.NotEqual(players[0].transform.position.x, players[1].transform.position.x);
            foreach (PlayerActionManager player in players)
            {
                Assert.Equal(PlayerActionManager.PlayerScope.Character, player.scope);
                Assert.Equal(player.playerID, player.userInput.playerID);
                Assert.Equal(player.playerID, player.moveController.playerID);
                Assert.NotNull(player.basicWeaponTriggerer);
                Assert.True(player.moveController.isLanded);
            }
            Assert.Empty(EngineLoop.exceptions);
        }
}
}
