using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Rails, conveyor belts and the slaughterhouse in the Slaughterhouse test level: a one-room level built by
    /// the room builder with two saw beacons, the slaughterhouse rules with their timed carcass creator (one carcass a
    /// second for 6 s, half of them to destroy), the HUD and one conveyor belt 12 units long.</summary>
    public class SlaughterhouseTests
    {
        static LevelRulesSlaughterhouse Rules() { return (LevelRulesSlaughterhouse)LevelManager.instance.levelRules; }

        static List<Carcass> CarcassesOnBelt()
        {
            return Object.FindObjectOfType<RailingsFollowerCreator>().currentFollowers.Select(f => f.GetComponent<Carcass>()).ToList();
        }

        static void Kill(Carcass carcass)
        {
            carcass.carcassDamageable.ReceiveDamage(new[] { new Damage { amount = 5, type = DamageType.Normal } }, null, TeamID.Player1, null);
        }

        [Fact]
        public void TheBeltCarriesCarcassesSawsRideTheirPathsAndTheRatioDecidesTheLevel()
        {
            GameRun.Boot("Slaughterhouse");
            GameRun.Until(() => CarcassesOnBelt().Count == 1);
            Carcass carcass = CarcassesOnBelt()[0];
            Assert.Equal(Carcass.State.Alive, carcass.state);
            Assert.Equal(new Vector3(-6, 2, 0), carcass.transform.position);
            GameRun.Frames(25);
            Assert.InRange(carcass.transform.position.x, -5.9f, 0f);

            // Three saws were asked for, but each of the two beacons holds one.
            SlaughterSawTrap[] saws = Object.FindObjectsOfType<SlaughterSawTrap>();
            Assert.Equal(2, saws.Length);
            Vector3 start = saws[0].railingsFollower.transform.position;
            GameRun.Until(() => saws[0].troopState == TroopState.Attacking);
            GameRun.Frames(20);
            Assert.NotEqual(start, saws[0].railingsFollower.transform.position);
            Assert.True(saws[0].railingsFollower.path.All(p => p.y > -0.6f), "the saw bounces off the floor");

            Kill(carcass);
            GameRun.Until(() => LevelManager.instance.isEnded, 800);
            LevelRulesSlaughterhouse rules = Rules();
            Assert.InRange(rules.totalTargetCattleCreated, 5, 6);
            Assert.Equal(1, rules.targetDestroyedCount);
            Assert.Equal(rules.totalTargetCattleCreated - 1, rules.targetMissedCount);
            Assert.Equal(LevelManager.CompletionType.MISSION_MISSED, LevelManager.instance.result);
            Assert.Equal(100 / rules.totalTargetCattleCreated + "%", GameObject.Find("Percentage").GetComponent<UILabel>().text);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Theory]
        [InlineData(3, 0.01f, LevelManager.CompletionType.SUCCESS)]
        [InlineData(3, 0f, LevelManager.CompletionType.MISSION_MISSED)]     // reaching the ratio exactly is not enough
        [InlineData(0, 0.01f, LevelManager.CompletionType.SUCCESS)]         // no carcass made: the HUD's 100 % wins
        public void OnlyARatioAboveTheTargetWins(int kills, float margin, LevelManager.CompletionType result)
        {
            GameRun.Boot("Slaughterhouse");
            LevelRulesSlaughterhouse rules = Rules();
            if (kills == 0) rules.secondsForMission = 0.5f;
            int killed = 0;
            GameRun.Until(() =>
            {
                Carcass alive = CarcassesOnBelt().FirstOrDefault(c => c.state == Carcass.State.Alive);
                if (alive != null && killed < kills) { Kill(alive); killed++; }
                return rules.state == LevelRulesSlaughterhouse.State.WaitingEnd;
            }, 800);
            rules.cattleDestroyedRatioForSuccess = rules.currentRatioDestroyed - margin;
            GameRun.Until(() => LevelManager.instance.isEnded);
            Assert.Equal(kills, rules.targetDestroyedCount);
            Assert.Equal(result, LevelManager.instance.result);
        }

        [Theory]
        [InlineData(true, false, 2)]    // jumps back to the start: one end a lap
        [InlineData(false, false, 3)]   // goes back and forth: an end at each side
        [InlineData(false, true, 2)]    // a closed loop: one end each time it passes the last point
        public void AFollowerReportsEachEndOfItsRailsOnce(bool jumpToStartOnEnd, bool closeLoop, int ends)
        {
            GameRun.Boot("Slaughterhouse");
            var rails = new GameObject("Rails").AddComponent<Railings>();
            rails.closeLoop = closeLoop;
            rails.trailPoints = new List<Vector3> { new Vector3(0, 0, 0), new Vector3(4, 0, 0), new Vector3(4, 4, 0) };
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
