using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The hospital in the Hospital test level: the level with its rules (half of the patients to save), a
    /// safe zone at x 6..10 and the patients HUD, a patient room at x -6 holding two patients, and the troop arena's
    /// stand-in player. The player's use of the room and of a patient is the call his interaction makes.</summary>
    public class HospitalTests
    {
        static HospitalLevelRules Rules() { return (HospitalLevelRules)LevelManager.instance.levelRules; }

        static PlayerActionManager Player() { return PlayerActionManager.GetPlayers().Single(p => p != null); }

        static void Boot()
        {
            GameRun.Boot("Hospital");
            GameRun.Frames(2);
        }

        static NPCVictim TakePatientOut(PlayerActionManager player)
        {
            var room = Object.FindObjectOfType<HospitalPatientRoom>();
            int index = Rules().victims.Count(v => v.state != NPCVictim.State_WaitingSafe);
            Assert.True(room.UseByPlayer(player));
            GameRun.Frames(2);
            return Rules().victims[index];
        }

        static void Kill(Damageable damageable)
        {
            damageable.ReceiveDamage(new[] { new Damage { amount = 10, type = DamageType.Normal } }, null, TeamID.BadBoys, null);
        }

        [Fact]
        public void APatientTakenFromHisRoomFollowsThePlayerToTheSafeZoneAndIsSaved()
        {
            Boot();
            PlayerActionManager player = Player();
            HospitalLevelRules rules = Rules();
            Assert.Equal(2, rules.totalVictims);
            Assert.All(rules.victims, v => Assert.Equal(NPCVictim.State_WaitingSafe, v.state));
            Assert.False(rules.victims[0].UseByPlayer(player));   // still in the room

            NPCVictim patient = TakePatientOut(player);
            Assert.Equal(new Vector3(-4.5f, 0, 0), patient.transform.position);
            Assert.Equal(NPCVictim.State_Idle, patient.state);
            player.transform.position = new Vector3(-3, 0, 0);
            Assert.True(patient.UseByPlayer(player));
            Assert.Equal(NPCVictim.State_Following, patient.state);

            GameRun.Until(() =>
            {
                player.transform.position = Vector3.MoveTowards(player.transform.position, new Vector3(9, 0, 0), 0.05f);
                return patient.IsSafe();
            }, 800);
            GameRun.Frames(30);
            Assert.Equal(1, rules.rescuedCount);
            Assert.Equal(LevelManager.CompletionType.SUCCESS, LevelManager.instance.result);
            Assert.Equal("1/2", GameObject.Find("Rescued").GetComponent<UILabel>().text);
            Assert.False(patient.UseByPlayer(player));
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void AFollowingPatientPanicsWhenHisPlayerDiesAndFleesFromAnEnemy()
        {
            Boot();
            PlayerActionManager player = Player();
            NPCVictim patient = TakePatientOut(player);
            player.transform.position = new Vector3(-3, 0, 0);
            patient.UseByPlayer(player);
            GameRun.Frames(10);

            Kill(player.damageable);
            Assert.Equal(NPCVictim.State_Panic, patient.state);
            Assert.Null(patient.playerToFollow);

            var enemy = Object.Instantiate(Resources.Load<GameObject>("Troops/Z_Irradiated"));
            enemy.transform.position = patient.transform.position + new Vector3(-1.5f, 0, 0);
            float start = patient.transform.position.x;
            GameRun.Until(() => patient.state == NPCVictim.State_Fleeing);
            GameRun.Frames(40);
            Assert.True(patient.transform.position.x > start + 0.5f, "flees away from the enemy: " + start + " -> " + patient.transform.position + " " + enemy.transform.position);
        }

        [Theory]
        [InlineData(1, LevelManager.CompletionType.IN_PROGRESS)]      // half dead: saving the other still wins
        [InlineData(2, LevelManager.CompletionType.MISSION_MISSED)]
        public void ThePatientsDeathsLoseTheLevelOnlyWhenTheRatioCanNoLongerBeReached(int deaths, LevelManager.CompletionType result)
        {
            Boot();
            PlayerActionManager player = Player();
            for (int i = 0; i < deaths; i++)
            {
                NPCVictim patient = TakePatientOut(player);
                Kill(patient.victimDamageable);
                Assert.Equal(NPCVictim.State_Dead, patient.state);
            }
            Assert.Equal(deaths, Rules().missedCount);
            Assert.Equal(result, LevelManager.instance.isEnded ? LevelManager.instance.result : LevelManager.CompletionType.IN_PROGRESS);
        }

        /// <summary>The HospitalBuilding test level: the hospital built at random (6 floors of 5 cells of 8 units) by its
        /// structure creator and decorators, with two wards of one patient each and an elevator whose stops last 2 s, or
        /// 0.25 s while a player rides it.</summary>
        [Fact]
        public void TheHospitalIsBuiltWithWardsInPlaceOfCellsAndItsElevatorHurriesForARider()
        {
            GameRun.Boot("HospitalBuilding");
            GameRun.Until(() => LevelManager.instance.started, 100);
            GameRun.Frames(2);
            HospitalStructureCreator creator = Object.FindObjectOfType<HospitalStructureCreator>();
            Assert.Equal(1f, creator.progress);
            Assert.All(creator.map[0], d => Assert.Equal(Directions.None, d & Directions.Down));    // no way below the ground floor
            Assert.Contains(creator.map[1], d => (d & (Directions.Up | Directions.Down)) != 0);

            HospitalPatientRoom[] wards = Object.FindObjectsOfType<HospitalPatientRoom>();
            Assert.Equal(2, wards.Length);
            foreach (HospitalPatientRoom ward in wards)
            {
                BuildingCell cell = ward.GetComponentInParent<BuildingCell>();
                Assert.InRange(cell.floor, 1, 4);
                Assert.False(cell.canHaveTargets);
                BuildingCell replaced = cell.transform.parent.GetComponentsInChildren<BuildingCell>(true)
                    .Single(c => c != cell && c.transform.position == cell.transform.position && c.type == cell.type);
                Assert.False(replaced.gameObject.activeSelf);
            }
            Assert.Equal(2, Rules().totalVictims);
            Assert.Equal("0/2", GameObject.Find("Rescued").GetComponent<UILabel>().text);

            HospitalElevator elevator = Object.FindObjectOfType<HospitalElevator>();
            Assert.Equal(2f, elevator.secondsStopped);
            Player().transform.position = elevator.transform.position + new Vector3(4, 0.5f, 0);
            GameRun.Frames(1);
            Assert.Equal(0.25f, elevator.secondsStopped);
            Player().transform.position = new Vector3(-3, 0, 0);
            GameRun.Frames(1);
            Assert.Equal(2f, elevator.secondsStopped);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
