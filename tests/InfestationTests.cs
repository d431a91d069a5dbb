using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>City infestation in the InfestationArena level: the missions manager, the stand-in player and a hive
    /// whose district counts down in the InfestationManager (loaded from its Resources prefab by the hive).</summary>
    public class InfestationTests
    {
        static List<bool> Ends()
        {
            var ends = new List<bool>();
            InfestationManager.instance.infestationEndListeners += (d, saved) => ends.Add(saved);
            return ends;
        }

        [Fact]
        public void DestroyingTheDistrictsHiveWinsIt()
        {
            GameRun.Boot("InfestationArena");
            EnemyHive hive = Object.FindObjectOfType<EnemyHive>();
            InfestedDistrict district = InfestationManager.instance.InfestedDistrictForZipCode(hive.zipCode, -1, false);
            var ends = Ends();
            GameRun.Until(() => hive.troopsAlive > 0, 100);
            float seconds = district.secondsLeft;
            GameRun.Frames(50);
            Assert.Equal(seconds - 1, district.secondsLeft, 2);
            Assert.True(district.isBeingInfested && district.threatLevel > 0);

            hive.damageable.ReceiveDamage(new[] { new Damage { amount = 20 } }, null, TeamID.Player1, null);
            GameRun.Frames(50);
            Assert.Equal(new[] { true }, ends);
            Assert.False(district.isLost);
            Assert.Equal(seconds - 1, district.secondsLeft, 2);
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
            int alive = Army.GetArmy(TeamID.BadBoys).troopsAliveList.Count;
            Assert.Equal(new[] { false }, ends);
            Assert.True(hive.isFinished);
            Assert.Equal(hive.troopsAlive + 1, alive);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
