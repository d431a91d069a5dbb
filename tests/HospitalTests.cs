using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>The Hospital mission entered from the city with the map's seed, as its input files play it: the hospital
    /// built at random (3 floors of 5 cells of 8 x 4 units, ladders up through the holes of its floors) with two wards of
    /// one patient each on its first floor (x 4 and 12), the rules (half of the patients to save), the safe zone and the
    /// exit by the spawn on the ground floor, the patients HUD.</summary>
    public class HospitalTests
    {
        static HospitalLevelRules Rules() { return (HospitalLevelRules)LevelManager.instance.levelRules; }

        static string Label(string name) { return GameObject.Find(name).GetComponent<UILabel>().text; }

        [Fact]
        public void FromTheMapThePlayerClimbsToAWardLeadsItsPatientDownToTheSafeZoneAndIsPaid()
        {
            const string inputs = "Missions/hospital-inputs.txt";
            MissionTests.StartSingle();
            MissionTests.Play(inputs, 1645);
            Assert.True(LevelManager.instance.started);
            HospitalStructureCreator creator = Object.FindObjectOfType<HospitalStructureCreator>();
            Assert.All(creator.map[0], d => Assert.Equal(Directions.None, d & Directions.Down));    // no way below the ground floor
            foreach (HospitalPatientRoom ward in Object.FindObjectsOfType<HospitalPatientRoom>())
            {
                BuildingCell cell = ward.GetComponentInParent<BuildingCell>();
                Assert.Equal(1, cell.floor);
                Assert.False(cell.canHaveTargets);
                Assert.Contains(cell.transform.parent.GetComponentsInChildren<BuildingCell>(true),
                    c => !c.gameObject.activeSelf && c.transform.position == cell.transform.position && c.type == cell.type);    // the cell it replaced
            }
            Assert.Equal(2, Rules().totalVictims);
            Assert.Equal("0/2", Label("Rescued"));

            // Up the ladder to the first ward: its patient, taken out, follows the player.
            MissionTests.Play(inputs, 1970);
            NPCVictim patient = Rules().victims.Single(v => v.state == NPCVictim.State_Following);
            Assert.Same(FlowTests.Players()[0], patient.playerToFollow);

            // Down through the hole by the ladder: he follows into the safe zone, which wins; the exit there leads to the rewards.
            MissionTests.Play(inputs, 2386);
            Assert.True(patient.IsSafe());
            Assert.Equal(1, Rules().rescuedCount);
            Assert.Equal("1/2", Label("Rescued"));
            Assert.False(Rules().IsPerfectScore());     // the other patient left behind
            MissionTests.PaidAndBackOnTheMap(inputs, 2470, 130, 36);    // 30 + 20 x 0.3 for the 30 points over 100
        }

        /// <summary>The host's end report, the level started: the patients HUD on the level's own stack, the in-game UI's HUD
        /// and the hospital's intro outside the stacks, one line each.</summary>
        [Fact]
        public void TheEndReportShowsThePatientsHudOfTheLevelsStackAndTheIntroOutsideIt()
        {
            string output = GameRun.RunHost("1700", "--mode", "Single", "--seed", "33", "--inputs", "Missions/hospital-inputs.txt");
            Assert.Contains("HUD HUD(Clone): 0/2", output);
            Assert.Contains("HUD HUD(Clone): P1 | 10/10", output);
            Assert.Contains("Screen Intro: MISSION_HOSPITAL | 1/2", output);
        }

        [Fact]
        public void ShotPatientsFleeAndDieAndBothDeadLoseTheMission()
        {
            const string inputs = "Missions/hospital-loss-inputs.txt";
            MissionTests.StartSingle();
            MissionTests.Play(inputs, 1965);
            NPCVictim first = Rules().victims[0];
            Assert.Equal((NPCVictim.State_Fleeing, 1), (first.state, first.victimDamageable.health));

            // Dead: half of them can still be saved.
            MissionTests.Play(inputs, 1975);
            Assert.Equal(NPCVictim.State_Dead, first.state);
            Assert.Equal(1, Rules().missedCount);
            Assert.False(LevelManager.instance.isEnded);

            MissionTests.Play(inputs, 2790);
            Assert.All(Rules().victims, v => Assert.Equal(NPCVictim.State_Dead, v.state));
            Assert.Equal((LevelManager.State.ENDED, LevelManager.CompletionType.MISSION_MISSED), (LevelManager.instance.state, LevelManager.instance.result));

            // The exit by the spawn leads back to the map, with no reward.
            MissionTests.Play(inputs, 3070);
            Assert.Equal("Level_Tank", SceneManager.GetActiveScene().name);
            Assert.Equal(0, FlowTests.Players()[0].money);
            Assert.Equal(Mission.State.Failure, MissionManager.instance.lastMission.state);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void ThePlayerStopsAtTheBuildingsEnds()
        {
            const string inputs = "Missions/hospital-ends-inputs.txt";
            MissionTests.StartSingle();
            MissionTests.Play(inputs, 1760);
            Transform player = Assert.Single(FlowTests.Players()).transform;
            Assert.True(Vector3.Distance(new Vector3(-7.7f, 0.8f), player.position) < 0.01f, "at the entrance cell's end wall: " + player.position);
            MissionTests.Play(inputs, 2200);
            Assert.True(Vector3.Distance(new Vector3(31.7f, 0.8f), player.position) < 0.01f, "at the last cell's end wall: " + player.position);
        }
    }
}
