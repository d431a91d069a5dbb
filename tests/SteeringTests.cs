/*
 * Boots the steering stage and checks that the seeker holds at the origin for its first frames,
 * then moves along x only, while the chaser closes on it from behind without passing it.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SteeringTests
    {
        [Fact]
        public void SeekAndPursueAgentsStartOnCueAndCloseOnTheirTargets()
        {
            GameRun.Boot("SteeringStage");
            Transform seeker = GameObject.Find("Seeker").transform, chaser = GameObject.Find("Chaser").transform;
            GameRun.Frames(4);
            Assert.Equal(Vector3.zero, seeker.position);

            GameRun.Frames(60);
            Assert.InRange(seeker.position.x, 1f, 6f);
            Assert.InRange(chaser.position.x, -4f + 1f, seeker.position.x);
            Assert.Equal(0f, seeker.position.y);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
