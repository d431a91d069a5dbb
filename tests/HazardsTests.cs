using Rewired;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Area detectors, kill areas, platforms and wall crawling in the HazardsStage test level.</summary>
    public class HazardsTests
    {
        [Fact]
        public void TheLiftCarriesThePlayerTheKillZoneKillsHimAndTheCrawlerWalksTheBlock()
        {
            // The stage's inputs: the single player jumps onto the lift as it comes, rides it, then walks left into the kill zone.
            GameRun.Boot("HazardsStage");
            Host.Inputs inputs = GameRun.Inputs("Hazards/inputs.txt");
            Transform lift = GameObject.Find("Lift").transform, crawler = GameObject.Find("Crawler").transform;
            var area = GameObject.Find("KillZone").GetComponent<AreaRangeDetector>();
            Host.Start.Run(59, inputs);
            PlayerActionManager player = PlayerActionManager.GetPlayerForID(1);
            Assert.InRange(lift.position.x, 1.7f, 1.9f);
            Assert.InRange(crawler.position.x, 6.6f, 6.8f);
            Assert.Equal(0.75f, crawler.position.y, 3);
            Assert.Equal(0f, crawler.GetComponent<Rigidbody2D>().gravityScale);

            Host.Start.Run(60, inputs);
            Assert.Same(lift, player.transform.parent);  // riding it, the lift's way left
            Assert.InRange(player.transform.position.x, -0.5f, 0f);
            Assert.False(player.damageable.isDead);
            Host.Start.Run(80, inputs);
            Assert.Null(player.transform.parent);
            Assert.True(player.damageable.isDead);
            Assert.Contains(player.GetComponent<Collider2D>(), area.entities);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
