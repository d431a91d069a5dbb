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
        [InlineData("Gun", 0f)]
        [InlineData("Bazooka", 0f)]
        [InlineData("GrenadeLauncher", 0f)]
        [InlineData("Knife", 3f)]
        [InlineData("Hammer", 3f)]
        [InlineData("Sword", 3f)]
        [InlineData("Laser", 0f)]
        [InlineData("Mine", 3f)]
        [InlineData("FlareGun", 0f)]
        [InlineData("LimeGun", 0f)]
        [InlineData("OrbitalCannon", 0f)]
        [InlineData("ShellGun", 0f)]
        [InlineData("Stringer", 0f)]
        [InlineData("Hook", 0f)]
        public void EachWeaponHitsItsTargetAndSpendsAUse(string prefab, float x)
        {
            Weapon weapon = Arm(prefab, x);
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
        public void ATouchWeaponHitsWhatItSweepsOnceAndAnAnimatedOneOnItsHitFrame()
        {
            var touch = Arm("TouchBlade", 2f);
            touch.AttackContinuous(null);
            for (int i = 0; i < 10; i++) { touch.transform.position += new Vector3(0.3f, 0f, 0f); GameRun.Frames(1); }
            Assert.Equal(98, target.health);

            Weapon club = Arm("Club", 3f);
            club.Attack(0f, target);
            GameRun.Frames(2);
            Assert.Equal(100, target.health);
            GameRun.Until(() => target.health == 98, 20);  // the animation's hit-frame event
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void ARamHurtsByItsSpeedAndAPoolHurtsWhatEntersIt()
        {
            // Collisions and triggers reach a weapon that is idle (disabled), as Unity sends them.
            Weapon ram = Arm("Ram", 1f);
            ram.GetComponent<Rigidbody2D>().velocity = new Vector2(5f, 0f);
            GameRun.Frames(40);
            Assert.Equal(90, target.health);  // 2 x speed 5

            ram.transform.position = new Vector3(1f, 0f, 0f);
            GameRun.Frames(2);
            ram.GetComponent<Rigidbody2D>().velocity = new Vector2(1.25f, 0f);
            GameRun.Frames(100);
            Assert.Equal(89, target.health);  // 2 x 1.25, scaled by half between the speed limits 0.5 and 2

            Weapon pool = Arm("AcidPool", 1f);
            pool.transform.position = new Vector3(4f, 0f, 0f);
            GameRun.Frames(5);
            Assert.Equal(98, target.health);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void ASprayerHurtsOnlyWhenItsParticlesHit()
        {
            Weapon sprayer = Arm("Sprayer", 1f);
            sprayer.Attack(0f, target);
            // The engine's part: its particles report the collisions the particle system holds.
            sprayer.SendMessage("OnParticleCollision", target.gameObject);
            Assert.Equal(100, target.health);
            sprayer.GetComponent<ParticleSystem>().SetCollisionEvents(target.gameObject, 3);
            sprayer.SendMessage("OnParticleCollision", target.gameObject);
            sprayer.SendMessage("OnParticleCollision", target.gameObject);
            Assert.Equal(96, target.health);  // 40 x the damage factor 0.05, each report
            Assert.Equal(5, sprayer.clipLoader.totalUsesLeft);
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

        [Fact]
        public void AFullyChargedShotStartsBulletTimeForItsInterval()
        {
            GameRun.Boot("WeaponRange");
            target = GameObject.Find("Target").GetComponent<Damageable>();
            Object.Instantiate(Resources.Load<GameObject>("Weapons/BulletTime"));
            GameRun.Click("Single");
            GameRun.Frames(5);
            PlayerActionManager player = PlayerActionManager.GetPlayerForID(1);
            var triggerer = Object.Instantiate(Resources.Load<GameObject>("Weapons/Triggerers/ChargeGun"), player.transform, false).GetComponent<WeaponAttackTriggerer>();
            player.AssignWeaponTriggerer(triggerer, WeaponItemOnSale.WeaponRole.Basic);
            GameRun.Frames(1);

            // A short hold: a plain shot, no bullet time.
            Press(ActionKey.Shot, true);
            GameRun.Frames(10);
            Press(ActionKey.Shot, false);
            GameRun.Frames(20);
            Assert.Equal(98, target.health);
            Assert.Equal(1f, Time.timeScale);

            // Held past the weapon's charge time: a charged shot (five times the damage) and half speed for a second.
            Press(ActionKey.Shot, true);
            GameRun.Frames(30);
            Press(ActionKey.Shot, false);
            GameRun.Frames(5);
            Assert.Equal(0.5f, Time.timeScale);
            GameRun.Frames(40);
            Assert.Equal(88, target.health);
            GameRun.Frames(20);
            Assert.Equal(1f, Time.timeScale);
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
        public void AChargingGunGlowsFillsItsBarSoundsAndItsShotKicksThePlayerBack()
        {
            PlayerActionManager player = Spawn();
            var gun = Object.Instantiate(Resources.Load<GameObject>("Weapons/Triggerers/ChargeGun"), player.transform, false);
            player.AssignWeaponTriggerer(gun.GetComponent<WeaponAttackTriggerer>(), WeaponItemOnSale.WeaponRole.Basic);
            GameRun.Frames(1);
            var glow = gun.transform.Find("Glow").GetComponent<SpriteRenderer>();
            var bar = gun.transform.Find("Charge").GetComponent<UISlider>();
            var reload = gun.transform.Find("Reload").GetComponent<UnityEngine.UI.Slider>();
            var effect = gun.GetComponent<WeaponChargeEffect>();
            var audio = gun.GetComponent<WeaponAudio>();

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
            Assert.Equal(-5f, player.GetComponent<Rigidbody2D>().velocity.x, 2);
            GameRun.Frames(2);
            Assert.Equal(0.4f, reload.value, 2);  // 0.04 s of the 0.1 s cooldown
            GameRun.Frames(28);
            Assert.True(player.transform.position.x < x - 1f);
            Assert.Equal(90, target.health);
            Assert.True(Playing(audio, "damageEvent"));

            // Two taps empty the batch: the reload sounds. Three more spend the gun (the player puts it away); fired again
            // it sounds its empty click.
            System.Action tap = () => { Press(ActionKey.Shot, true); GameRun.Frames(5); Press(ActionKey.Shot, false); GameRun.Frames(6); };
            tap(); tap();
            Assert.True(Playing(audio, "reloadEvent"));
            GameRun.Frames(30);
            tap(); tap(); tap();
            Assert.False(Playing(audio, "cannotAttackEvent"));
            gun.GetComponent<Weapon>().Attack();
            Assert.True(Playing(audio, "cannotAttackEvent"));
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void InTheAirALevelShotDoesNotPushThePlayerBack()
        {
            // The recoil in the air keeps only its up or down part.
            PlayerActionManager player = Spawn();
            var gun = Object.Instantiate(Resources.Load<GameObject>("Weapons/Triggerers/ChargeGun"), player.transform, false);
            player.AssignWeaponTriggerer(gun.GetComponent<WeaponAttackTriggerer>(), WeaponItemOnSale.WeaponRole.Basic);
            Press(ActionKey.Jump, true);
            GameRun.Frames(10);
            Press(ActionKey.Shot, true);
            GameRun.Frames(6);
            Press(ActionKey.Shot, false);
            Assert.False(player.moveController.isLanded);
            Assert.Equal(0f, player.GetComponent<Rigidbody2D>().velocity.x);
            Assert.Equal(5, gun.GetComponent<Weapon>().clipLoader.totalUsesLeft);  // it did fire
        }

        [Fact]
        public void ALaserHumsWhileItFiresAndAHookClanksWhereItStops()
        {
            Weapon laser = Arm("Laser", 0f);
            var hum = laser.GetComponent<ContinuousWeaponAudio>();
            var beam = ((GARNOVO.FMODExtensions.FMODEventWrapper)typeof(ContinuousWeaponAudio).GetField("attackEvent",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(hum)).audioEvent;
            FMOD.Studio.ParameterInstance activity;
            beam.getParameter("TR_Generic", out activity);
            float value;
            laser.AttackContinuous(target);
            GameRun.Frames(5);
            Assert.True(Playing(hum, "attackEvent"));
            activity.getValue(out value);
            Assert.Equal(1f, value);
            laser.StopAttack();
            GameRun.Frames(2);
            activity.getValue(out value);
            Assert.Equal(0f, value);
            Assert.True(Playing(hum, "attackEvent"));  // the beam winds down while the laser is out
            laser.gameObject.SetActive(false);
            Assert.False(Playing(hum, "attackEvent"));

            // Aimed up past the target, the hook reaches the end of its range and clanks there.
            Weapon hook = Arm("Hook", 0f);
            hook.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
            var clank = hook.GetComponent<HookWeaponAudio>();
            hook.Attack(0f, null);
            GameRun.Frames(60);
            Assert.True(Playing(clank, "hitObstaclesEvent"));
            Assert.InRange(((GARNOVO.FMODExtensions.FMODEventWrapper)typeof(HookWeaponAudio).GetField("hitObstaclesEvent",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(clank)).audioEvent.attributes.position.y, 5.5f, 6f);  // at the hook's tip
            Assert.Equal(100, target.health);
            Assert.Empty(EngineLoop.exceptions);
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
                Assert.True(path.points3.Min(p => Vector2.Distance(p, at)) < 15f);  // half the 28 pixels between the drawn points
            }
            GameRun.Frames(40);  // the path stays a second after the throw
            Assert.Equal(WeaponTrajectoryPlotter.State.Hidden, plotter.state);
            Assert.False(path.active);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheHudShowsThePlayersWeaponsTheirUsesAndHisMoney()
        {
            PlayerActionManager player = Spawn();
            Transform hud = GameObject.Find("P1").transform;
            WeaponUsesUI Slot(string slot) { return hud.Find("Weapons/" + slot).GetComponentInChildren<WeaponUsesUI>(); }
            Assert.Equal("6", Slot("Basic").usesLabel.text);
            Assert.Null(Slot("Secondary"));
            Assert.Equal("0", hud.Find("Money").GetComponent<UILabel>().text);

            Press(ActionKey.Shot, true);
            Press(ActionKey.Shot, false);
            Assert.Equal("5", Slot("Basic").usesLabel.text);

            // A second weapon gets its own widget; a coin picked up shows in the wallet.
            var gun = Object.Instantiate(Resources.Load<GameObject>("Weapons/Triggerers/ChargeGun"), player.transform, false);
            player.AssignWeaponTriggerer(gun.GetComponent<WeaponAttackTriggerer>(), WeaponItemOnSale.WeaponRole.Secondary);
            GameRun.Frames(1);
            Assert.Equal("6", Slot("Secondary").usesLabel.text);

            Object.Instantiate(Resources.Load<GameObject>("Pickups/Coin5"), player.transform.position, Quaternion.identity);
            GameRun.Frames(10);
            Assert.Equal("5", hud.Find("Money").GetComponent<UILabel>().text);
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

        [Fact]
        public void KillsCloseEnoughTogetherStartAKillingSpree()
        {
            PlayerActionManager player = Spawn();
            var spree = player.GetComponentInChildren<PlayerKillingSpree>();
            spree.enemiesToEnable = 2;
            spree.secondsBetweenEnemies = 1f;
            GameRun.Frames(75);  // the first window runs out with no kill

            Object.Instantiate(Resources.Load<GameObject>("Weapons/Dummy"), new Vector3(2f, 0.5f, 0f), Quaternion.identity);
            Object.Instantiate(Resources.Load<GameObject>("Weapons/Dummy"), new Vector3(3f, 0.5f, 0f), Quaternion.identity);
            for (int i = 0; i < 2; i++)
            {
                Assert.False(spree.isSpreeEnabled);
                Press(ActionKey.Shot, true);
                Press(ActionKey.Shot, false);
                GameRun.Frames(15);
            }
            // The kill that opened the window counts.
            Assert.True(spree.isSpreeEnabled);
            Assert.Equal(1f, spree.ratio);
            Assert.Equal(100, target.health);
            // While it lasts the player's basic gun hits two harder, the enemies slow to half speed, and the spree's
            // counter shows no kill missing.
            Army enemies = Army.GetOpposingArmy(player.army);
            var label = player.transform.Find("Spree/Count").GetComponent<TMPro.TextMeshProUGUI>();
            var animator = player.transform.Find("Spree").GetComponent<Animator>();
            Assert.Equal("0", label.text);
            Assert.True(animator.GetBool(HashedParameters.B_ACTIVE));
            GameRun.Frames(30);
            Assert.Equal(0.5f, enemies.timeScale);
            Press(ActionKey.Shot, true);
            Press(ActionKey.Shot, false);
            GameRun.Frames(30);
            Assert.Equal(96, target.health);

            // Once it ends, all goes back and the counter shows two kills to go.
            spree.secondsEnabled = 1f;
            GameRun.Frames(30);
            Assert.False(spree.isSpreeEnabled);
            Assert.Equal("2", label.text);
            Assert.False(animator.GetBool(HashedParameters.B_ACTIVE));
            Assert.Equal(1f, enemies.timeScale);
            Press(ActionKey.Shot, true);
            Press(ActionKey.Shot, false);
            GameRun.Frames(30);
            Assert.Equal(94, target.health);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
