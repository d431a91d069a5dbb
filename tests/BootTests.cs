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
            Host.Start.Boot();
            Host.Start.Run(50);

            Assert.Equal(50, Time.frameCount);
            Assert.Equal(1f, InGameTime.time, 3);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
