using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PickupsTests
    {
        static GameObject Drop(string prefab, PlayerActionManager player)
        {
            var pickup = Object.Instantiate(Resources.Load<GameObject>(prefab));
            pickup.transform.position = player.transform.position + new Vector3(0.4f, 0.3f, 0);
            return pickup;
        }

        static void Use()
        {
            Rewired.ReInput.SetButton(0, (int)ActionKey.Use, true);
            GameRun.Frames(3);
            Rewired.ReInput.SetButton(0, (int)ActionKey.Use, false);
            GameRun.Frames(2);
        }

        [Fact]
        public void AWeaponIsTakenByUseAmmoByTouchAndAChargeStationBuffsTheWeaponOnceUntilItRecovers()
        {
            var player = StoreTests.Spawn();
            player.transform.position = new Vector3(6, 0.3f, 0);
            GameRun.Frames(10);

            Assert.Null(player.specialWeaponTriggerer);
            var weaponPickup = Drop("Pickups/WeaponItem", player);
            GameRun.Frames(30);
            Assert.NotNull(weaponPickup);
            Use();
            Assert.True(weaponPickup == null);
            Assert.IsType<ProjectilesWeapon>(player.specialWeaponTriggerer.weapon);

            var clip = player.specialWeaponTriggerer.weapon.clipLoader;
            clip.Use(2);
            int usesLeft = clip.totalUsesLeft;
            var ammo = Drop("Pickups/AmmoItem", player);
            GameRun.Frames(60);
            Assert.True(ammo == null);
            Assert.Equal(usesLeft + clip.usesPerReload, clip.totalUsesLeft);

            var station = Drop("Pickups/ChargeStation", player).GetComponent<ChargeStation>();
            var pistol = player.basicWeaponTriggerer.weapon;
            Use();
            Assert.Equal(DamageType.Fire, pistol.GetComponent<WeaponDamagesModifier>().damageType);
            Assert.True(station.reloading);
            Assert.False(station.UseByPlayer(player));
            GameRun.Frames(60);
            Assert.False(station.reloading);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
