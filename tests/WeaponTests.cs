using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class WeaponTests
    {
        static Damageable target;

        /// <summary>The firing range with the weapon prefab placed at x, aiming right at the target.</summary>
        static Weapon Arm(string prefab, float x)
        {
            GameRun.Boot("WeaponArena");
            target = GameObject.Find("Target").GetComponent<Damageable>();
            GameObject weapon = Object.Instantiate(Resources.Load<GameObject>("Weapons/" + prefab), new Vector3(x, 0f, 0f), Quaternion.identity);
            GameRun.Frames(1);
            return weapon.GetComponent<Weapon>();
        }

        [Theory]
        [InlineData("Gun", 0f)]
        [InlineData("Bazooka", 0f)]
        [InlineData("GrenadeLauncher", 0f)]
        [InlineData("Knife", 3f)]
        [InlineData("Hammer", 3f)]
        [InlineData("Sword", 3f)]
        [InlineData("Laser", 0f)]
        [InlineData("Mine", 3f)]
        public void EachWeaponHitsItsTargetAndSpendsAUse(string prefab, float x)
        {
            Weapon weapon = Arm(prefab, x);
            weapon.Attack(0f, target);
            GameRun.Frames(60);
            System.Console.WriteLine(prefab + " health " + target.health + " uses " + weapon.clipLoader.currentNumberOfUses + " total " + weapon.clipLoader.totalUsesLeft);
            Assert.True(target.health < 100);
            Assert.Equal(5, weapon.clipLoader.totalUsesLeft);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
