using Rewired;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Ledges in the ClimbStage test level (the platform level with a catwalk 1.9 above its floor at x 1..5,
    /// a jump-down area, and a climber troop on the floor at x 7).</summary>
    public class ClimbTests
    {
        [Fact]
        public void TheClimberJumpsUpToThePlayerOnTheCatwalkAndThePlayerDropsThroughIt()
        {
            GameRun.Boot("ClimbStage");
            GameRun.Click("Single");
            GameRun.Frames(10);
            PlayerActionManager player = Assert.Single(FlowTests.Players());
            Transform climber = GameObject.Find("Climber").transform;
            player.transform.position = new Vector3(3.5f, 2.8f, 0);
            GameRun.Frames(30);
            Assert.True(player.moveController.isLanded);
            Assert.Equal(2.7f, player.transform.position.y, 2);

            // The climber walks up under the catwalk and jumps onto it.
            GameRun.Until(() => climber.position.x < 5f && Mathf.Abs(climber.position.y - 1.9f) < 0.01f, 400);

            // Down and jump: the character drops through the catwalk to the floor...
            ReInput.SetAxis(0, 1, -1);
            ReInput.SetButton(0, (int)ActionKey.Jump, true);
            GameRun.Frames(2);
            ReInput.SetButton(0, (int)ActionKey.Jump, false);
            ReInput.SetAxis(0, 1, 0);
            GameRun.Until(() => player.transform.position.y < 0.81f, 100);
            // ...and, once out of its area, stands on it again.
            player.transform.position = new Vector3(3.5f, 2.8f, 0);
            GameRun.Frames(30);
            Assert.Equal(2.7f, player.transform.position.y, 2);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
