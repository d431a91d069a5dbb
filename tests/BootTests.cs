using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public class BootTests
    {
        /// <summary>The host's start boots the main menu: the game's managers come up and the game clock runs with the frames.</summary>
        [Fact]
        public void TheStartBringsUpTheGamesManagersAndRunsTheClock()
        {
            string[] report = GameRun.RunHost("50").Split('\n');

            Assert.Contains("Up: GameSessionManager, MissionManager, TroopManager, StatisticsManager, UserInputManager, InGameTime", report);
            Assert.Contains("Ran 50 frames, game time 0.98 s, scene Boot", report);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
