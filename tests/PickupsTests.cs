/*
 * Uses a charge station once, then fires the player's basic gun at a target and records each hit.
 * The recorded hits check that the station's boost lasts a fixed number of shots and then undoes
 * itself. The test also checks that the station refuses a second use while it reloads, and is no
 * longer reloading at the end.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PickupsTests
    {
        /// <summary>
        /// Holds Use for 3 frames, then releases it and runs 2 more frames so the release is seen
        /// before the next input.
        /// </summary>
        static void Use()
        {
            Rewired.ReInput.SetButton(0, (int)ActionKey.Use, true);
            GameRun.Frames(3);
            Rewired.ReInput.SetButton(0, (int)ActionKey.Use, false);
            GameRun.Frames(2);
        }

        [Fact]
        public void TheChargeStationBoostsTheGunForItsShotsAndRecovers()
        {
            GameRun.Boot("ChargeStationRange");
            GameRun.Click("Single");
            GameRun.Frames(5);
            var target = GameObject.Find("Target").GetComponent<Damageable>();
            var station = Object.FindObjectOfType<ChargeStation>();
            Weapon gun = PlayerActionManager.GetPlayerForID(1).basicWeaponTriggerer.weapon;
            Use();
            Assert.Equal(DamageType.Fire, gun.damages[0].type);
            Assert.True(station.reloading);
            // A second use while the station is reloading is refused.
            Assert.False(station.UseByPlayer(PlayerActionManager.GetPlayerForID(1)));

            // The station's three shots hit for 2 + 2, then the gun's damage and its own six uses are as they were.
            var hits = new System.Collections.Generic.List<int>();
            target.listenersDamage += (d, amount, p, dir) => hits.Add(amount);
            // Ten presses, each held for 2 frames and followed by 30, while the expected list
            // holds nine hits.
            for (int shot = 0; shot < 10; shot++)
            {
                Rewired.ReInput.SetButton(0, (int)ActionKey.Shot, true);
                GameRun.Frames(2);
                Rewired.ReInput.SetButton(0, (int)ActionKey.Shot, false);
                GameRun.Frames(30);
            }
            // The first three hits are 4, the gun's 2 plus the station's 2; after that the gun's
            // own 2.
            Assert.Equal(new[] { 4, 4, 4, 2, 2, 2, 2, 2, 2 }, hits);
            Assert.Equal(DamageType.Normal, gun.damages[0].type);
            Assert.Equal(2, gun.damages[0].amount);
            Assert.Equal(6, gun.clipLoader.numberOfUses);
            Assert.False(station.reloading);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
