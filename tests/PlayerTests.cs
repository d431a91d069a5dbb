using System.Linq;
using Rewired;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Player character, vehicle, co-op revive and player areas (J23–J25).</summary>
    public class PlayerTests
    {
        static void Press(int rewiredId, ActionKey key, int frames = 2)
        {
            ReInput.SetButton(rewiredId, (int)key, true);
            GameRun.Frames(frames);
            ReInput.SetButton(rewiredId, (int)key, false);
            GameRun.Frames(1);
        }

        static T Get<T>(PlayerActionManager player, string child) where T : Component { return player.transform.Find(child).GetComponent<T>(); }

        [Fact]
        public void TheVehicleDrivesFacingItsWayBurstsAndSkidsToATurbo()
        {
            GameRun.Boot();
            FlowTests.StartSession("Single");
            PlayerActionManager player = FlowTests.Players()[0];
            var move = (TopDownMoveController)player.moveController;
            var turbo = player.GetComponent<TopDownMoveTurboSkidding>();
            var rigidbody = player.GetComponent<Rigidbody2D>();

            ReInput.SetAxis(0, 0, -1);
            GameRun.Frames(40);
            System.Console.WriteLine("v " + rigidbody.velocity + " x " + player.transform.position);
            Assert.Equal("Left", player.animator.runtimeAnimatorController.name);
            Assert.InRange(rigidbody.velocity.x, -move.maxSpeed * 1.2f, -move.maxSpeed * 0.8f);
            Assert.Equal(Mathf.RoundToInt(25 * rigidbody.velocity.magnitude).ToString(), Get<UnityEngine.UI.Text>(player, "HUD/Speed").text);

            Press(0, ActionKey.Jump);
            System.Console.WriteLine("v " + rigidbody.velocity + " x " + player.transform.position);
            Assert.Equal(2, move.bursts);
            Assert.Equal(2, Get<UnityEngine.UI.Slider>(player, "HUD/Bursts").value);
            Assert.True(rigidbody.velocity.x < -move.maxSpeed * 1.5f);

            ReInput.SetAxis(0, 0, 0);
            GameRun.Frames(180);
            Assert.Equal(3, move.bursts);
            ReInput.SetAxis(0, 1, 1);
            ReInput.SetButton(0, (int)ActionKey.Flip, true);
            GameRun.Frames(30);
            Assert.True(move.skidding);
            Assert.Equal(TopDownMoveTurboSkidding.State.Loading, turbo.state);
            GameRun.Until(() => turbo.turboLoaded, 200);
            float before = rigidbody.velocity.y;
            ReInput.SetButton(0, (int)ActionKey.Flip, false);
            GameRun.Frames(2);
            System.Console.WriteLine("v " + rigidbody.velocity + " before " + before);
            Assert.True(rigidbody.velocity.y > before + 3f);
            Assert.False(move.skidding);
            Assert.Equal(TopDownMoveTurboSkidding.State.Empty, turbo.state);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
