using Xunit;

namespace Game.Tests
{
    /// <summary>Lives, game over and the end of a session (issue 38: J02, J06, J13, J16).</summary>
    public class SessionEndTests
    {
        /// <summary>The final boss's mission from its lobby: the player stands still and dies with a life left, so a life is
        /// spent and the map loads; the vehicle's HUD shows the one life left.</summary>
        [Fact]
        public void APlayerWhoDiesWithALifeLeftIsBackOnTheMapWithOneLifeLess()
        {
            string output = GameRun.RunHost("1000", "--scene", "FinalBossLobby", "--inputs", "Missions/dead-inputs.txt");
            Assert.Contains("HUD HUD(Clone): P1 | 1 | 20/20", output);
            Assert.EndsWith("scene Level_Tank", output.TrimEnd());
        }
    }
}
