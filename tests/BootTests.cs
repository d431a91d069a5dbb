using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public class BootTests
    {
        [Fact]
        public void TheStartRunsFramesOfTheGameClock()
        {
            GameRun.Boot();
            GameRun.Frames(49);

            Assert.Equal(50, Time.frameCount);
            Assert.True(InGameTime.time > 0.9f);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
