/*
 * Boots the InfestationArena level, finds its hive and the district the InfestationManager keeps
 * for the hive's zip code, and records every infestation end through Ends. One test plays the
 * vehicle's shots from an input file until the hive is finished and the district is saved; the
 * other runs with no inputs until the district's time is out and it is lost. Ends subscribes on
 * the manager's current instance, so each test calls it after Boot.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>City infestation in the InfestationArena level, played as the city is, in the vehicle that the level's
    /// loader spawns: the missions manager and a hive whose district counts down in the InfestationManager (loaded from
    /// its Resources prefab by the hive).</summary>
    public class InfestationTests
    {
        /// <summary>
        /// Each end adds its saved flag to the returned list in the order the events fire, so a
        /// test compares the whole list after running frames.
        /// </summary>
        static List<bool> Ends()
        {
            var ends = new List<bool>();
            InfestationManager.instance.infestationEndListeners += (d, saved) => ends.Add(saved);
            return ends;
        }

        [Fact]
        public void TheVehiclesShotsDestroyTheDistrictsHiveAndWinIt()
        {
            GameRun.Boot("InfestationArena");
            EnemyHive hive = Object.FindObjectOfType<EnemyHive>();
            InfestedDistrict district = InfestationManager.instance.InfestedDistrictForZipCode(hive.zipCode, -1, false);
            var ends = Ends();
            Host.Inputs inputs = GameRun.Inputs("Infestation/inputs.txt");
            Host.Start.Run(50, inputs);
            Assert.True(district.isBeingInfested && district.threatLevel > 0);
            Assert.True(hive.damageable.health < hive.damageable.initialHealth);

            Host.Start.Run(250, inputs);
            Assert.True(hive.isFinished);
            Assert.Equal(new[] { true }, ends);
            Assert.False(district.isLost);
            // The district's time left is taken once the hive is done; the same value 50 frames
            // later shows the countdown has stopped.
            float seconds = district.secondsLeft;
            GameRun.Frames(50);
            Assert.Equal(seconds, district.secondsLeft);
            Assert.False(PlayerActionManager.GetPlayerForID(1).damageable.isDead);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void ADistrictWhoseTimeRunsOutIsLostAndItsHiveLeavesAMonster()
        {
            GameRun.Boot("InfestationArena");
            EnemyHive hive = Object.FindObjectOfType<EnemyHive>();
            InfestedDistrict district = InfestationManager.instance.InfestedDistrictForZipCode(hive.zipCode, -1, false);
            var ends = Ends();
            GameRun.Until(() => district.isLost, 1600);
            // The bad boys' army is counted after the loss, so it includes whatever the finished
            // hive left behind.
            int alive = Army.GetArmy(TeamID.BadBoys).troopsAliveList.Count;
            Assert.Equal(new[] { false }, ends);
            Assert.Same(district, InfestationManager.instance.LostDistrictForZipCode(hive.zipCode));
            Assert.True(hive.isFinished);
            // One troop more than the hive's own live troops is the monster it leaves.
            Assert.Equal(hive.troopsAlive + 1, alive);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
