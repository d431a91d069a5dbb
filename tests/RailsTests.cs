using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Platform layouts on rails in the RailsStage test level: a layout slides in from y 6 to 0 at each 5 s
    /// difficulty stage while the last slides back out; its cart is a nested prefab that its proxy sets on the layout's
    /// rail (x -3..3 through a middle stop at 0, speed 3, half a second at each stop), with sparks at the middle stop.</summary>
    public class RailsTests
    {
        static RailingsFollower[] Carts()
        {
            return Object.FindObjectsOfType<Railings>().Select(r => r.transform.parent.GetComponentInChildren<RailingsFollower>()).ToArray();
        }

        [Fact]
        public void ALayoutSlidesInItsCartRidesTheRailWithSparksAndTheNextStageSwapsTheLayout()
        {
            // The stage's inputs: the single player spawns on the floor under the rails and walks right.
            GameRun.Boot("RailsStage");
            Host.Inputs inputs = GameRun.Inputs("Rails/inputs.txt");
            Host.Start.Run(29, inputs);
            Assert.True(PlayerActionManager.GetPlayerForID(1).transform.position.x > 1f);
            RailingsFollower cart = Carts().Single();
            Transform layout = cart.transform.parent.parent;
            Assert.Same(layout.Find("Rail").GetComponent<Railings>(), cart.railings);
            Assert.Equal(3f, cart.speed);
            Assert.InRange(layout.position.y, 1f, 5f);
            Assert.Equal(-3f, cart.transform.position.x, 3);    // still at its start while sliding

            GameRun.Until(() => cart.currentIndex == 2 && !cart.isMoving, 200);    // resting at the middle stop, bound for the last
            Assert.Equal(0f, layout.position.y, 3);
            ParticlesStreak sparks = Object.FindObjectsOfType<ParticlesStreak>().Single();
            Assert.Equal(cart.transform.position, sparks.transform.position);
            Assert.True(sparks.particles.isPlaying);

            GameRun.Until(() => Carts().Length == 2, 200);
            RailingsFollower next = Carts().Single(c => c != cart);
            Assert.False(cart.enabled);
            Assert.False(next.enabled);
            GameRun.Until(() => cart == null, 200);
            Assert.True(next.enabled);
            Assert.Equal(0f, next.transform.parent.parent.position.y, 3);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Theory]
        [InlineData(true, false, 2)]    // jumps back to the start: one end a lap
        [InlineData(false, false, 3)]   // goes back and forth: an end at each side
        [InlineData(false, true, 2)]    // a closed loop: one end each time it passes the last point
        public void AFollowerReportsEachEndOfItsRailsOnce(bool jumpToStartOnEnd, bool closeLoop, int ends)
        {
            GameRun.Boot("RailsStage");
            var rails = new GameObject("Rails").AddComponent<Railings>();
            rails.closeLoop = closeLoop;
            rails.trailPoints = new System.Collections.Generic.List<Vector3> { new Vector3(0, 0, 0), new Vector3(4, 0, 0), new Vector3(4, 4, 0) };
            var follower = new GameObject("Follower").AddComponent<RailingsFollower>();
            follower.railings = rails;
            follower.speed = 8;
            follower.acceleration = 1000;
            follower.jumpToStartOnEnd = jumpToStartOnEnd;
            int ended = 0, stops = 0;
            follower.endReachedListeners += f => ended++;
            follower.stopReachedListeners += f => stops++;
            GameRun.Until(() => stops == 8);
            Assert.Equal(ends, ended);
        }
    }
}
