using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Area detectors, kill areas, platforms and wall crawling in the HazardsStage test level.</summary>
    public class HazardsTests
    {
        [Fact]
        public void TheKillZoneKillsTheIntruderTheLiftCarriesItsRiderAndTheCrawlerWalksTheBlock()
        {
            GameRun.Boot("HazardsStage");
            var intruder = GameObject.Find("Intruder").GetComponent<Damageable>();
            Transform lift = GameObject.Find("Lift").transform, rider = GameObject.Find("Rider").transform, crawler = GameObject.Find("Crawler").transform;
            var area = GameObject.Find("KillZone").GetComponent<AreaRangeDetector>();
            GameRun.Frames(60);
            Assert.True(intruder.isDead);
            Assert.Contains(intruder.GetComponent<Collider2D>(), area.entities);
            Assert.Same(lift, rider.parent);
            Assert.InRange(lift.position.x, -1.3f, -1.1f);
            Assert.InRange(rider.position.x, -1.3f, -1f);
            Assert.InRange(crawler.position.x, 6.6f, 6.8f);
            Assert.Equal(0.75f, crawler.position.y, 3);
            Assert.Equal(0f, crawler.GetComponent<Rigidbody2D>().gravityScale);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
