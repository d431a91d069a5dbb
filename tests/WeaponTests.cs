using System.Linq;
using Rewired;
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
        [InlineData("Gun")]
        [InlineData("GrenadeLauncher")]
        public void EachWeaponHitsItsTargetAndSpendsAUse(string prefab)
        {
            Weapon weapon = Arm(prefab, 0f);
            weapon.Attack(0f, target);
            GameRun.Frames(60);
            Assert.True(target.health < 100);
            Assert.Equal(5, weapon.clipLoader.totalUsesLeft);
            Assert.Empty(EngineLoop.exceptions);
        }
    
        [Theory]
        [InlineData("ChasingGun")]
        [InlineData("AutoAimGun")]
        public void AHomingOrAutoAimedShotReachesATargetOffItsAim(string prefab)
        {
            Weapon weapon = Arm(prefab, 0f);
            weapon.transform.rotation = Quaternion.Euler(0f, 0f, 50f);
            weapon.Attack(0f, target);
            GameRun.Frames(60);
            Assert.Equal(98, target.health);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void ADelayedLoaderWaitsItsDelayThenFiresInBatchesWithoutEnd()
        {
            Weapon turret = Arm("Turret", 3f);
            var ui = Object.Instantiate(Resources.Load<GameObject>("Weapons/UsesUI")).GetComponent<WeaponUsesUI>();
            ui.weapon = turret;
            int refused = 0;
            turret.weaponCannotAttackListeners += w => refused++;

            turret.Attack(0f, target);
            Assert.Equal(1, refused);
            GameRun.Frames(40);
            turret.Attack(0f, target);
            GameRun.Frames(10);
            turret.Attack(0f, target);
            Assert.Equal(96, target.health);
            Assert.False(turret.IsLoaded());

            GameRun.Frames(30);
            Assert.True(turret.IsLoaded());
            Assert.False(turret.IsDepleted());
            turret.Attack(0f, target);
            Assert.Equal(94, target.health);
            GameRun.Frames(1);
            Assert.Equal("*", ui.usesLabel.text);
        }

        [Fact]
        public void ALimitedWeaponCountsDownToEmptyAndRefusesToFire()
        {
            Weapon gun = Arm("Gun", 0f);
            var ui = Object.Instantiate(Resources.Load<GameObject>("Weapons/UsesUI")).GetComponent<WeaponUsesUI>();
            ui.weapon = gun;
            int unloaded = 0, refused = 0;
            gun.weaponUnloadedListeners += w => unloaded++;
            gun.weaponCannotAttackListeners += w => refused++;

            for (int i = 0; i < 7; i++) { gun.Attack(0f, target); GameRun.Frames(30); }
            Assert.Equal(88, target.health);
            Assert.True(gun.IsDepleted());
            Assert.Equal(1, refused);
            Assert.Equal(2, unloaded);
            Assert.Equal("0", ui.usesLabel.text);
            Assert.False(gun.isReloadFull);

            Assert.Equal(3, gun.ReloadWeaponLoads(1));
            GameRun.Frames(30);
            Assert.False(gun.IsDepleted());
            Assert.True(gun.isReloadFull);
            Assert.Equal("3", ui.usesLabel.text);
        }

        [Fact]
        public void AClipAnimatorShowsTheLoaderStateUntilItIsDestroyed()
        {
            Weapon gun = Arm("ClipGun", 0f);
            Animator animator = gun.GetComponent<Animator>();
            Assert.True(animator.GetBool(WeaponClipLoaderAnimator.hashed_B_BatchLoaded));
            for (int i = 0; i < 3; i++) { GameRun.Frames(10); gun.Attack(0f, target); }  // three shots empty the batch
            Assert.False(animator.GetBool(WeaponClipLoaderAnimator.hashed_B_BatchLoaded));
            GameRun.Frames(30);
            Assert.True(animator.GetBool(WeaponClipLoaderAnimator.hashed_B_BatchLoaded));

            // Once destroyed it leaves the loader's events: the bools stay as they were.
            Object.Destroy(gun.transform.Find("Clip").gameObject);
            GameRun.Frames(1);
            for (int i = 0; i < 3; i++) { GameRun.Frames(10); gun.Attack(0f, target); }
            Assert.True(gun.IsDepleted());
            Assert.False(animator.GetBool(WeaponClipLoaderAnimator.hashed_B_Empty));
            Assert.True(animator.GetBool(WeaponClipLoaderAnimator.hashed_B_BatchLoaded));
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void AShotgunFansItsProjectilesAroundTheAim()
        {
            var shotgun = (ProjectilesWeapon)Arm("Shotgun", 0f);
            var angles = new System.Collections.Generic.List<float>();
            shotgun.shotListeners += (p, t, ratio, direction) => angles.Add(Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);

            shotgun.Attack(0f, target);

            Assert.Equal(2, angles.Count);
            Assert.Equal(-5f, angles[0], 2);
            Assert.Equal(5f, angles[1], 2);
        }
    
        [Fact]
        public void AnImpactTriggererFiresItsWeaponAtWhatTheListedWeaponHit()
        {
            Weapon gun = Arm("ImpactGun", 0f);
            gun.Attack(0f, target);
            GameRun.Frames(20);
            Assert.Equal(95, target.health);
        }

        /// <summary>The player range with the single player spawned holding the range's gun, his input connected.</summary>
        static PlayerActionManager Spawn()
        {
            GameRun.Boot("WeaponRange");
            target = GameObject.Find("Target").GetComponent<Damageable>();
            GameRun.Click("Single");
            GameRun.Frames(5);
            return PlayerActionManager.GetPlayerForID(1);
        }

        static void Press(ActionKey key, bool down) { ReInput.SetButton(0, (int)key, down); GameRun.Frames(1); }

        [Fact]
        public void APlayerFiresHisGunWithTheShotKey()
        {
            PlayerActionManager player = Spawn();
            Weapon gun = player.basicWeaponTriggerer.weapon;
            Assert.IsType<ProjectilesWeapon>(gun);

            Press(ActionKey.Shot, true);
            Press(ActionKey.Shot, false);
            GameRun.Frames(20);

            Assert.Equal(98, target.health);
            Assert.Equal(5, gun.clipLoader.totalUsesLeft);

            // Aiming up at 60 degrees snaps to the 45 degree sector of four: the shot flies over the target.
            ReInput.SetAxis(0, 0, 0.5f);
            ReInput.SetAxis(0, 1, 0.87f);
            GameRun.Frames(2);
            Assert.Equal(45f, ((ProjectilesWeapon)gun).weaponMuzzle.eulerAngles.z, 2);
            Press(ActionKey.Shot, true);
            Press(ActionKey.Shot, false);
            GameRun.Frames(20);
            Assert.Equal(98, target.health);
            Assert.Equal(4, gun.clipLoader.totalUsesLeft);
            Assert.Empty(EngineLoop.exceptions);
        }

        /// <summary>An auxiliary triggerer placed on the player as the auxiliary weapon perk places it.</summary>
        static WeaponAttackTriggerer Aux(PlayerActionManager player, string prefab)
        {
            var triggerer = Object.Instantiate(Resources.Load<GameObject>("Weapons/Triggerers/" + prefab), player.transform, false).GetComponent<WeaponAttackTriggerer>();
            player.AssignWeaponTriggerer(triggerer, WeaponItemOnSale.WeaponRole.Auxiliar);
            GameRun.Frames(1);
            return triggerer;
        }

        [Fact]
        public void ThePlayersMovesInvincibilityAndCoinsFireTheirTriggerers()
        {
            PlayerActionManager player = Spawn();
            Aux(player, "HitFall");
            Aux(player, "Spin");
            var reactor = player.gameObject.AddComponent<DR_TemporaryInvincible>();
            Aux(player, "WhileInvulnerable");
            var coins = Aux(player, "OnMoneyPicked");
            var ratios = new System.Collections.Generic.List<float>();
            coins.weapon.attackListeners += (w, ratio) => ratios.Add(ratio);

            // A jump, then jump with the stick down: the hit fall fires on landing.
            player.moveController.canHitFall = true;
            Press(ActionKey.Jump, true);
            GameRun.Frames(10);
            Press(ActionKey.Jump, false);
            ReInput.SetAxis(0, 1, -1f);
            Press(ActionKey.Jump, true); Press(ActionKey.Jump, false);
            ReInput.SetAxis(0, 1, 0f);
            GameRun.Frames(60);
            Assert.Equal(99, target.health);

            player.moveController.canFlip = true;
            Press(ActionKey.Flip, true); Press(ActionKey.Flip, false);
            GameRun.Frames(30);
            Assert.Equal(96, target.health);

            reactor.ActivateInvincibility(0.5f);
            GameRun.Frames(30);
            Assert.Equal(86, target.health);

            Army.GetArmy(target.teamID).AddDamageable(target);  // as a target beacon enlists what it places
            // Each coin fires one critical hit (factor = coin value) at the enemy; the charge is the time since the last one.
            Object.Instantiate(Resources.Load<GameObject>("Pickups/Coin5"), player.transform.position, Quaternion.identity);
            GameRun.Frames(10);
            Object.Instantiate(Resources.Load<GameObject>("Pickups/Coin5"), player.transform.position, Quaternion.identity);
            GameRun.Frames(30);
            Assert.Equal(71, target.health);
            Assert.Equal(10, player.money);
            Assert.Equal(2, ratios.Count);
            Assert.Equal(1f, ratios[0]);
            Assert.True(ratios[1] < 0.5f);
            Assert.Empty(EngineLoop.exceptions);
        }

        static bool Playing(Component component, string eventField)
        {
            var wrapper = (GARNOVO.FMODExtensions.FMODEventWrapper)component.GetType().GetField(eventField,
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.FlattenHierarchy).GetValue(component);
            FMOD.Studio.PLAYBACK_STATE state;
            wrapper.audioEvent.getPlaybackState(out state);
            return state == FMOD.Studio.PLAYBACK_STATE.PLAYING;
        }

        [Fact]
        public void AThrowersPreviewFollowsItsChargeAndShowsWhereTheGrenadeFlies()
        {
            PlayerActionManager player = Spawn();
            var thrower = Object.Instantiate(Resources.Load<GameObject>("Weapons/Triggerers/GrenadeThrower"), player.transform, false);
            player.AssignWeaponTriggerer(thrower.GetComponent<WeaponAttackTriggerer>(), WeaponItemOnSale.WeaponRole.Basic);
            var plotter = thrower.GetComponent<WeaponTrajectoryPlotter>();
            var path = (Vectrosity.VectorLine)typeof(WeaponTrajectoryPlotter).GetField("line", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(plotter);
            ReInput.SetAxis(0, 1, 1f);  // aimed straight up
            GameRun.Frames(2);
            Assert.Equal(WeaponTrajectoryPlotter.State.Hidden, plotter.state);
            Assert.False(path.active);

            Press(ActionKey.Shot, true);
            GameRun.Frames(10);
            Assert.Equal(WeaponTrajectoryPlotter.State.Loading, plotter.state);
            Assert.True(path.active);
            Assert.True(Playing(plotter, "aimingEvent"));
            GameRun.Frames(20);
            Assert.Equal(WeaponTrajectoryPlotter.State.Full, plotter.state);

            // Released: the path drawn at the throw is kept; the grenade flies along it (the path is in screen points).
            Projectile grenade = null;
            thrower.GetComponent<ThrowingWeapon>().shotListeners += (p, t, ratio, direction) => grenade = p;
            Press(ActionKey.Shot, false);
            Assert.Equal(WeaponTrajectoryPlotter.State.Shot, plotter.state);
            Assert.False(Playing(plotter, "aimingEvent"));
            for (int i = 0; i < 12; i++)
            {
                GameRun.Frames(1);
                Vector3 at = Camera.main.WorldToScreenPoint(grenade.transform.position);
                Assert.True(path.points2.Min(p => Vector2.Distance(p, at)) < 15f);  // half the 28 pixels between the drawn points
            }
            GameRun.Frames(40);  // the path stays a second after the throw
            Assert.Equal(WeaponTrajectoryPlotter.State.Hidden, plotter.state);
            Assert.False(path.active);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheRangesInputsThrowAWeakGrenadeThenAFullyChargedOneWhereTheStickAims()
        {
            GameRun.Boot("WeaponRange");
            var inputs = Host.Inputs.FromFile(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources", "Weapons", "inputs.txt"));
            Host.Start.Run(5, inputs);
            var throws = new System.Collections.Generic.List<string>();
            ((ThrowingWeapon)PlayerActionManager.GetPlayerForID(1).supportWeaponTriggerer.weapon).shotListeners +=
                (p, t, ratio, direction) => throws.Add(ratio.ToString("0.0") + " " + direction);
            Host.Start.Run(195, inputs);
            // Level, then aimed down at the top of the jump: the aim holds where the stick points.
            Assert.Equal(new[] { "0.4 (1.00, 0.00, 0.00)", "1.0 (0.00, -1.00, 0.00)" }, throws);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void AGrenadeThrownJustAfterAFlipOrAtTheTopOfAJumpGoesFullyCharged()
        {
            PlayerActionManager player = Spawn();
            var ratios = new System.Collections.Generic.List<float>();
            player.supportWeaponTriggerer.weapon.attackListeners += (w, ratio) => ratios.Add(ratio);
            player.moveController.canFlip = true;
            var hover = player.GetComponentInChildren<ChargeShotOnHover>();

            // Held a fifth of a second on the ground: a weak throw.
            Press(ActionKey.Grenade, true);
            GameRun.Frames(10);
            Press(ActionKey.Grenade, false);
            GameRun.Frames(30);

            // Let go as the flip ends: full charge, and the next flip follows on its own.
            Press(ActionKey.Grenade, true);
            Press(ActionKey.Flip, true); Press(ActionKey.Flip, false);
            GameRun.Until(() => !player.moveController.isFlipping, 100);
            Press(ActionKey.Grenade, false);
            GameRun.Frames(10);
            Assert.True(player.moveController.isFlipping);
            GameRun.Frames(60);

            // Let go at the top of a jump, aiming down: full charge.
            ReInput.SetAxis(0, 1, -1f);
            Press(ActionKey.Grenade, true);
            Press(ActionKey.Jump, true);
            GameRun.Until(() => hover.chargeShots, 100);
            Assert.False(player.moveController.canJump);  // in the air
            Press(ActionKey.Grenade, false);
            Press(ActionKey.Jump, false);
            GameRun.Frames(10);
            Assert.Equal(new[] { 0.44f, 1f, 1f }, ratios.Select(r => (float)System.Math.Round(r, 2)));
            Assert.Empty(EngineLoop.exceptions);
        }

        /// <summary>The armory with the single player spawned: he walks right towards the named thing on the floor, lets go
        /// of the stick that far before it, and presses Use (a weapon lying there is his).</summary>
        static PlayerActionManager Take(string thing, float before = 1.6f)
        {
            GameRun.Boot("Armory");
            GameRun.Click("Single");
            GameRun.Frames(5);
            PlayerActionManager player = PlayerActionManager.GetPlayerForID(1);
            float x = GameObject.Find(thing).transform.position.x;
            ReInput.SetAxis(0, 0, 1f);
            GameRun.Until(() => player.transform.position.x > x - before);
            ReInput.SetAxis(0, 0, 0f);
            GameRun.Frames(40);
            GameRun.Press(0, ActionKey.Use);
            target = GameObject.Find(thing + "Target").GetComponent<Damageable>();
            return player;
        }

        static void Hold(ActionKey key, int frames) { Press(key, true); GameRun.Frames(frames); Press(key, false); }

        [Fact]
        public void TheArmorysInputsFireEachWeaponAtItsTargetAndEndInBulletTime()
        {
            string report = GameRun.RunHost("2060", "--scene", "Armory", "--inputs", "Weapons/armory-inputs.txt");
            string[] targets = report.Split('\n').Single(l => l.StartsWith("Others: ")).Split(", ").Where(t => t.Contains("Target health")).ToArray();
            Assert.Equal(18, targets.Length);
            Assert.DoesNotContain(targets, t => t.EndsWith(" 100"));
            Assert.Contains("Time scale 0.5", report);
        }

        [Fact]
        public void ALaserHumsWhileItFiresAndAHookClanksWhereItStops()
        {
            Weapon laser = Take("Laser").basicWeaponTriggerer.weapon;
            var hum = laser.GetComponent<ContinuousWeaponAudio>();
            var beam = ((GARNOVO.FMODExtensions.FMODEventWrapper)typeof(ContinuousWeaponAudio).GetField("attackEvent",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(hum)).audioEvent;
            FMOD.Studio.ParameterInstance activity;
            beam.getParameter("TR_Generic", out activity);
            float value;
            Press(ActionKey.Shot, true);
            GameRun.Frames(5);
            Assert.True(Playing(hum, "attackEvent"));
            activity.getValue(out value);
            Assert.Equal(1f, value);
            Press(ActionKey.Shot, false);
            GameRun.Frames(2);
            activity.getValue(out value);
            Assert.Equal(0f, value);
            Assert.True(Playing(hum, "attackEvent"));  // the beam winds down while the laser is out

            // Aimed up past the target, the hook reaches the end of its range and clanks there.
            PlayerActionManager player = Take("Hook", 3f);
            var clank = player.basicWeaponTriggerer.weapon.GetComponent<HookWeaponAudio>();
            ReInput.SetAxis(0, 1, 1f);
            GameRun.Frames(2);
            Hold(ActionKey.Shot, 2);
            GameRun.Frames(60);
            Assert.True(Playing(clank, "hitObstaclesEvent"));
            Assert.InRange(((GARNOVO.FMODExtensions.FMODEventWrapper)typeof(HookWeaponAudio).GetField("hitObstaclesEvent",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(clank)).audioEvent.attributes.position.y, 6f, 7f);  // at the hook's tip
            Assert.Equal(100, target.health);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheChargeGunTakenAsSecondGunShowsInTheHudAndItsChargeGlowsFillsItsBarSoundsAndKicks()
        {
            PlayerActionManager player = Take("ChargeGun");
            Transform hud = GameObject.Find("P1").transform;
            WeaponUsesUI Slot(string slot) { return hud.Find("Weapons/" + slot).GetComponentInChildren<WeaponUsesUI>(); }
            Assert.Equal("*", Slot("Basic").usesLabel.text);
            Assert.Equal("6", Slot("Secondary").usesLabel.text);
            Assert.Equal("5", hud.Find("Money").GetComponent<UILabel>().text);  // the coin on the way

            GameRun.Press(0, ActionKey.Switch);
            GameObject gun = player.currentWeaponTriggerer.gameObject;
            var glow = gun.transform.Find("Glow").GetComponent<SpriteRenderer>();
            var bar = gun.transform.Find("Charge").GetComponent<UISlider>();
            var reload = gun.transform.Find("Reload").GetComponent<UnityEngine.UI.Slider>();
            var effect = gun.GetComponent<WeaponChargeEffect>();
            var audio = gun.GetComponent<WeaponAudio>();

            // In the air a level shot keeps only the up or down part of its kick: his drift goes on as it was.
            Rigidbody2D body = player.GetComponent<Rigidbody2D>();
            Press(ActionKey.Jump, true);
            GameRun.Frames(10);
            float drift = body.velocity.x;
            Hold(ActionKey.Shot, 5);
            Press(ActionKey.Jump, false);
            Assert.True(body.velocity.y > 0f);
            Assert.InRange(body.velocity.x, drift * 0.6f, drift);  // only the air's drag slows it, a plain shot's kick would be 1
            Assert.Equal("5", Slot("Secondary").usesLabel.text);  // it did fire, over the target
            GameRun.Frames(60);

            // Held: the glow and the bar grow with the charge, the loading sound plays, and the charged sound once full.
            Press(ActionKey.Shot, true);
            GameRun.Frames(12);
            Assert.True(glow.enabled);
            Assert.Equal(0.48f, glow.transform.localScale.x, 2);
            Assert.Equal(0.48f, bar.value, 2);
            Assert.True(Playing(effect, "loadingEvent"));
            Assert.False(Playing(effect, "chargedEvent"));
            GameRun.Frames(15);
            Assert.True(Playing(effect, "chargedEvent"));

            // Released: the glow and loading sound stop, the player is pushed back five times harder than by a plain shot,
            // the cooldown bar refills, and the hit sounds.
            float x = player.transform.position.x;
            Press(ActionKey.Shot, false);
            Assert.False(glow.enabled);
            Assert.False(Playing(effect, "loadingEvent"));
            Assert.InRange(body.velocity.x, -5f, -4.5f);
            GameRun.Frames(2);
            Assert.Equal(0.3f, reload.value, 2);  // 0.03 s of the 0.1 s cooldown: three frames at bullet time's half speed
            GameRun.Frames(60);
            Assert.True(player.transform.position.x < x - 1f);
            Assert.Equal(90, target.health);
            Assert.True(Playing(audio, "damageEvent"));
            Assert.Equal("4", Slot("Secondary").usesLabel.text);

            // A third shot empties the batch: the reload sounds.
            Assert.False(Playing(audio, "reloadEvent"));
            Hold(ActionKey.Shot, 5);
            Assert.True(Playing(audio, "reloadEvent"));
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void AFullyChargedShotStartsBulletTimeForItsInterval()
        {
            PlayerActionManager player = Take("ChargeGun");
            GameRun.Press(0, ActionKey.Switch);

            // A short hold: a plain shot, no bullet time.
            Hold(ActionKey.Shot, 10);
            GameRun.Frames(20);
            Assert.Equal(98, target.health);
            Assert.Equal(1f, Time.timeScale);

            // Held past the weapon's charge time: a charged shot (five times the damage) and half speed for a second.
            Hold(ActionKey.Shot, 30);
            GameRun.Frames(5);
            Assert.Equal(0.5f, Time.timeScale);
            GameRun.Frames(40);
            Assert.Equal(88, target.health);
            GameRun.Frames(20);
            Assert.Equal(1f, Time.timeScale);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TenKillsFourSecondsApartStartAKillingSpree()
        {
            // The spree's inputs: the player turns left and shoots the armory's ten dummies, one a second or less apart.
            GameRun.Boot("Armory");
            Host.Inputs inputs = GameRun.Inputs("Weapons/spree-inputs.txt");
            Host.Start.Run(215, inputs);
            PlayerActionManager player = PlayerActionManager.GetPlayerForID(1);
            var spree = player.GetComponentInChildren<PlayerKillingSpree>();
            var label = player.transform.Find("Spree/Count").GetComponent<TMPro.TextMeshProUGUI>();
            var animator = player.transform.Find("Spree").GetComponent<Animator>();
            Assert.False(spree.isSpreeEnabled);
            Assert.Equal("1", label.text);
            Host.Start.Run(25, inputs);
            Assert.DoesNotContain(Object.FindObjectsOfType<Damageable>(), d => d.name == "Dummy");

            // While it lasts the enemies slow to half speed and the counter shows no kill missing.
            Assert.True(spree.isSpreeEnabled);
            Assert.Equal("0", label.text);
            Assert.True(animator.GetBool(HashedParameters.B_ACTIVE));
            GameRun.Frames(30);
            Army enemies = Army.GetOpposingArmy(player.army);
            Assert.Equal(0.5f, enemies.timeScale);

            // It ends eight seconds on: all goes back and the counter shows ten kills to go.
            GameRun.Frames(400);
            Assert.False(spree.isSpreeEnabled);
            Assert.Equal("10", label.text);
            Assert.False(animator.GetBool(HashedParameters.B_ACTIVE));
            Assert.Equal(1f, enemies.timeScale);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
