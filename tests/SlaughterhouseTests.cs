using System.Linq;
using Rewired;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The Slaughterhouse mission entered from the city with the map's seed: a one-room level built by the room
    /// builder with two saw beacons, the slaughterhouse rules with their timed carcass creator (a carcass a second for
    /// 6 s, infested or regular at even odds, more than half of the infested ones to destroy), the HUD, one conveyor belt
    /// 12 units long over the spawn, and the exit by the spawn.</summary>
    public class SlaughterhouseTests
    {
        static LevelRulesSlaughterhouse Rules() { return (LevelRulesSlaughterhouse)LevelManager.instance.levelRules; }

        static string Label(string name) { return GameObject.Find(name).GetComponent<UILabel>().text; }

        [Fact]
        public void FromTheMapThePlayerShootsTheInfestedCarcassesOffTheBeltAndIsPaid()
        {
            const string inputs = "Missions/slaughterhouse-inputs.txt";
            MissionTests.StartSingle();
            MissionTests.Play(inputs, 1060);
            LevelRulesSlaughterhouse rules = Rules();
            Assert.Equal((2, 2), (rules.totalTargetCattleCreated, rules.targetDestroyedCount));
            Assert.Equal("100%", Label("Percentage"));
            MissionTests.PaidAndBackOnTheMap(inputs, 1160, 200, 50);
        }

        [Fact]
        public void ShootingARegularCarcassLowersTheScoreAndTheRegularOnesLetPassAreNoMiss()
        {
            const string inputs = "Missions/slaughterhouse-regular-inputs.txt";
            MissionTests.StartSingle();
            MissionTests.Play(inputs, 600);
            var passed = new System.Collections.Generic.List<Carcass.Type>();
            Rules().carcassMissedListeners += c => passed.Add(c.carcassType);
            MissionTests.Play(inputs, 1060);
            Assert.Equal(new[] { Carcass.Type.Regular, Carcass.Type.Regular, Carcass.Type.Regular }, passed);
            Assert.Equal((2, 2, 0), (Rules().totalTargetCattleCreated, Rules().targetDestroyedCount, Rules().targetMissedCount));
            MissionTests.PaidAndBackOnTheMap(inputs, 1160, 190, 48);    // 10 points off for the regular one: 30 + 20 x 0.9
        }

        [Fact]
        public void TheBeltCarriesCarcassesSawsRideTheirPathsAndLettingThemPassLosesTheMission()
        {
            MissionTests.EnterFromTheMap(Mission.MissionType.Slaughterhouse, 33);
            GameRun.Frames(30);
            GameRun.Press(ReInput.SystemPlayerId, ActionKey.MenuBack);
            Carcass carcass = null;
            GameRun.Until(() => (carcass = Object.FindObjectsOfType<Carcass>().FirstOrDefault(c => c.gameObject.activeInHierarchy)) != null);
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

            GameRun.Until(() => LevelManager.instance.isEnded, 800);
            Assert.Equal(LevelManager.CompletionType.MISSION_MISSED, LevelManager.instance.result);
            Assert.Equal(Rules().totalTargetCattleCreated, Rules().targetMissedCount);
            Assert.Equal("0%", Label("Percentage"));
            Assert.Equal("00:00", Label("Time"));

            // The player stands in the exit: back to the map, with no reward.
            MissionTests.PassLoader("Level_Tank");
            Assert.Equal(0, FlowTests.Players()[0].money);
            Assert.Equal(Mission.State.Failure, MissionManager.instance.lastMission.state);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
