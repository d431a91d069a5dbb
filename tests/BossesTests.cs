/*
 * Each test drives a boss fight frame by frame. Boss<T> boots an arena, chooses single play and
 * waits for an active boss. The test then moves the player by setting his transform, waits on the
 * boss's troopState or animator weapon number within GameRun.Until frame limits, and deals damage
 * directly through ReceiveDamage. Hit, Shoot, KillReinforcements and DiesOnce are the shared
 * steps. Every counter added to the static Troop.defeatedListeners is cleared by setting it to
 * null a few frames later, so the next test starts with none; the last two tests feed recorded
 * inputs through the host instead of dealing damage directly.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Bosses in the BossArena level: the single-player choice, a BossCodeSpawner that creates the boss when the
    /// level starts, BossProgressionUpdate and the TroopDeathSequence that follows every boss created.</summary>
    public class BossesTests
    {
        /// <summary>
        /// Boots the scene, waits two frames, clicks Single, and then gives the boss up to 50
        /// frames to appear. Only bosses active in the hierarchy count, so inactive copies of T are
        /// passed over. The Until condition stores the match in boss as it tests, so no second
        /// search is needed.
        /// </summary>
        static T Boss<T>(string scene = "BossArena") where T : Troop
        {
            GameRun.Boot(scene);
            GameRun.Frames(2);
            GameRun.Click("Single");
            T boss = null;
            GameRun.Until(() => (boss = Object.FindObjectsOfType<T>().FirstOrDefault(b => b.gameObject.activeInHierarchy)) != null, 50);
            return boss;
        }

        [Fact]
        public void BloodyBobSlashesAcrossTheScreenCallsAndHealsFightsCloseAndHisDeathRunsOnce()
        {
            BloodyBob bob = Boss<BloodyBob>();
            Damageable player = Object.FindObjectOfType<PlayerActionManager>().damageable;
            // Single also checks that the boss is the only living troop on the BadBoys side.
            Assert.Same(bob, Army.GetArmy(TeamID.BadBoys).troopsAliveList.Single());

            GameRun.Until(() => bob.troopState == TroopState.Slash, 200);
            GameRun.Until(() => bob.troopState == TroopState.WaitingEndOfAttack, 100);
            // The slash reaches a player more than 5 units away in x; health 8 is 2 below the 10
            // that the other tests take as full.
            Assert.True(Mathf.Abs(bob.transform.position.x - player.transform.position.x) > 5);
            Assert.Equal(8, player.health);
            GameRun.Until(() => bob.troopState != TroopState.WaitingEndOfAttack, 50);

            bob.damageable.ReceiveDamage(new[] { new Damage { amount = 10 } }, null, TeamID.Player1, null);
            GameRun.Until(() => bob.troopState == TroopState.ChargingAttack, 200);
            GameRun.Until(() => bob.troopState != TroopState.ChargingAttack, 100);
            // Bob starts at 40, the prefab's health checked below, and the 10 damage would leave
            // him at 30, so 35 means the charge healed him by 5.
            Assert.Equal(35, bob.damageable.health);

            Transform hit = bob.transform.Find("Hit");
            // One unit along the Hit child's right puts the player inside the close attack.
            player.transform.position = hit.position + hit.right;
            GameRun.Until(() => bob.troopState == TroopState.Attacking, 100);
            GameRun.Until(() => player.health < 8, 100);

            int defeated = 0;
            Troop.defeatedListeners += t => defeated++;
            // 40 is more than his 35 left, so this is the killing hit, and the counter must see
            // exactly one defeat.
            bob.damageable.ReceiveDamage(new[] { new Damage { amount = 40 } }, null, TeamID.Player1, null);
            GameRun.Frames(5);
            // Setting the static event to null removes this counter, so it counts no defeats in
            // later tests.
            Troop.defeatedListeners = null;
            Assert.Equal(1, defeated);
            Assert.False(bob.gameObject.activeSelf);
            Transform death = GameObject.Find("DeathAnimation").transform;
            Assert.Equal(bob.transform.position, death.position);
            // The death sequence also takes the player out: his object must deactivate within 100
            // frames.
            GameRun.Until(() => !player.gameObject.activeSelf, 100);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void EachBossKilledMakesTheNextStrongerAndTheSessionModifierWeakensIt()
        {
            BloodyBob first = Boss<BloodyBob>();
            first.damageable.ReceiveDamage(new[] { new Damage { amount = 40 } }, null, TeamID.Player1, null);
            GameRun.Frames(2);
            Assert.Equal(1, GameSessionManager.instance.bossesKilled);

            BossCodeSpawner spawner = Object.FindObjectOfType<BossCodeSpawner>();
            spawner.CreateBoss();
            BloodyBob second = Object.FindObjectsOfType<BloodyBob>().Single(b => b.gameObject.activeInHierarchy);
            // Second boss: 40 base plus 10 for the one kill gives 50, both as initial and as
            // current health.
            Assert.Equal(new[] { 50, 50 }, new[] { second.damageable.initialHealth, second.damageable.health });

            // Attach registers the session modifier before the second kill and before the third
            // boss is created.
            new GameObject().AddComponent<ModifyBossHealth>().Attach();
            second.damageable.ReceiveDamage(new[] { new Damage { amount = 50 } }, null, TeamID.Player1, null);
            GameRun.Frames(2);
            spawner.CreateBoss();
            BloodyBob third = Object.FindObjectsOfType<BloodyBob>().Single(b => b.gameObject.activeInHierarchy);
            // Third boss: 40 base plus 20 for two kills makes 60, less the modifier's 6.
            Assert.Equal(40 + 20 - 6, third.damageable.health);
            // The bonuses land on the created instance only, and the BloodyBob prefab still holds
            // 40.
            Assert.Equal(40, Resources.Load<GameObject>("Bosses/BloodyBob").GetComponent<Damageable>().initialHealth);
            Assert.Empty(EngineLoop.exceptions);
        }
            [Fact]
        public void ViciousVoltShootsThePlayerHisHealthIsHisPolesAndMoreShotsComeAsTheyBreak()
        {
            ViciousVolt volt = Boss<ViciousVolt>("ViciousVoltArena");
            Damageable player = Object.FindObjectOfType<PlayerActionManager>().damageable;
            // His poles are the Damageables among his children, other than his own.
            Damageable[] poles = volt.GetComponentsInChildren<Damageable>().Where(d => d != volt.damageable).ToArray();
            Assert.Equal(2, poles.Length);
            Assert.Equal(40, volt.damageable.health);
            GameRun.Until(() => player.health < 10, 100);

            var gun = (ProjectilesWeapon)volt.weapon;
            poles[0].ReceiveDamage(new[] { new Damage { amount = 15 } }, null, TeamID.Player1, null);
            // Damage to a pole comes off Volt's own health (40 - 15 = 25), and his gun now fires 2
            // projectiles a shot.
            Assert.Equal(25, volt.damageable.health);
            Assert.Equal(2, gun.projectilesPerShot);

            int defeated = 0;
            Troop.defeatedListeners += t => defeated++;
            // Pole 0 ends on 20 in all and pole 1 takes 20, making 40 together, the whole of
            // Volt's starting health, so he is defeated exactly once.
            poles[0].ReceiveDamage(new[] { new Damage { amount = 5 } }, null, TeamID.Player1, null);
            poles[1].ReceiveDamage(new[] { new Damage { amount = 20 } }, null, TeamID.Player1, null);
            GameRun.Frames(2);
            Troop.defeatedListeners = null;
            Assert.Equal(1, defeated);
            Assert.False(volt.gameObject.activeSelf);
            Assert.Empty(EngineLoop.exceptions);
        }

        static void Hit(Damageable d, int amount, Vector3 direction)
        {
            // The hit point is one unit back from the target's position against direction, so
            // Vector3.left means a hit coming from its right.
            d.ReceiveDamage(new[] { new Damage { amount = amount } }, null, TeamID.Player1, d.transform.position - direction, direction, null);
        }

        /// <summary>The last hit: the boss is defeated once, counted as killed, and his death animation plays where he fell.</summary>
        static void DiesOnce(Troop boss, int amount)
        {
            int defeated = 0;
            Troop.defeatedListeners += t => defeated++;
            Hit(boss.damageable, amount, Vector3.left);
            // Five frames let the defeat and the death sequence run before the counts are read.
            GameRun.Frames(5);
            Troop.defeatedListeners = null;
            Assert.Equal(1, defeated);
            // Each caller kills only this one boss, so the session count must read 1.
            Assert.Equal(1, GameSessionManager.instance.bossesKilled);
            Assert.Equal(boss.transform.position, GameObject.Find("DeathAnimation").transform.position);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void FilthyFuhrerPukesScreamsChasingShotsAtAFarPlayerShieldsOnHeavyDamageAndDiesOnce()
        {
            FilthyFuhrer fuhrer = Boss<FilthyFuhrer>("FilthyFuhrerArena");
            Damageable player = Object.FindObjectOfType<PlayerActionManager>().damageable;
            // With the player kept far away at x = 15, the test waits for the call; it then puts
            // him 6 to the boss's side, where he must lose health while the call is still running.
            player.transform.position = new Vector3(15, 0.3f, 0);
            GameRun.Until(() => fuhrer.troopState == TroopState.Call, 400);
            player.transform.position = fuhrer.transform.position + new Vector3(6, 0.3f, 0);
            GameRun.Until(() => player.health < 10, 100);
            Assert.Equal(TroopState.Call, fuhrer.troopState);
            KillReinforcements();

            GameRun.Until(() => fuhrer.troopState == TroopState.Idle, 150);
            // Two units behind the boss's facing, where the puke must hurt him within 60 frames.
            player.transform.position = fuhrer.transform.position - fuhrer.transform.right * 2;
            int health = player.health;
            GameRun.Until(() => fuhrer.troopState == TroopState.Puke, 100);
            GameRun.Until(() => player.health < health, 60);

            player.transform.position = new Vector3(8, 0.3f, 0);
            GameRun.Until(() => fuhrer.troopState == TroopState.Idle, 100);
            // One hit of 6 leaves him idle; a second 6, making 12 in all, raises the shield at
            // once, before any frame runs.
            Hit(fuhrer.damageable, 6, Vector3.left);
            Assert.Equal(TroopState.Idle, fuhrer.troopState);
            Hit(fuhrer.damageable, 6, Vector3.left);
            Assert.Equal(TroopState.Shield, fuhrer.troopState);
            GameRun.Frames(1);
            // The shield's collider turns on a frame after the state changes, and it turns off
            // again when the shield ends.
            Assert.True(fuhrer.shieldCollider.enabled);
            GameRun.Until(() => fuhrer.troopState != TroopState.Shield, 100);
            Assert.False(fuhrer.shieldCollider.enabled);

            DiesOnce(fuhrer, 60);
        }

        /// <summary>Waits for the wave the boss's call starts in his room (two zombies) and kills it.</summary>
        static void KillReinforcements()
        {
            // Only Z_Irradiated troops among the living BadBoys count; both must be present before
            // each takes 3 damage.
            Troop[] Zombies() => Army.GetArmy(TeamID.BadBoys).troopsAliveList.Where(t => t.type == TroopType.Z_Irradiated).ToArray();
            GameRun.Until(() => Zombies().Length == 2, 100);
            foreach (Troop zombie in Zombies()) zombie.damageable.ReceiveDamage(new[] { new Damage { amount = 3 } }, null, TeamID.Player1, null);
        }

        static Projectile Shoot(Vector3 from, Troop at)
        {
            // A fresh bullet from the prefab, set to 5 damage for Player1's side; its list of
            // targets hit is cleared, and it is fired from the given point toward the troop.
            Projectile bullet = Object.Instantiate(Resources.Load<GameObject>("Weapons/Bullet")).GetComponent<Projectile>();
            bullet.damages = new[] { new Damage { amount = 5 } };
            bullet.attackingTeam = TeamID.Player1;
            bullet.ResetTargetsHit();
            bullet.transform.position = from;
            bullet.Shot(at.transform.position - from, 10, null, null);
            return bullet;
        }

        [Fact]
        public void TommyTamerComesWithTwoBulldogbiesTorpedoesFromUnderThePlayerDeflectsShotsWhileCallingAndDiesOnce()
        {
            TommyTamer tommy = Boss<TommyTamer>("TommyTamerArena");
            Damageable player = Object.FindObjectOfType<PlayerActionManager>().damageable;
            Troop[] dogs = Army.GetArmy(TeamID.BadBoys).troopsAliveList.Where(t => t.type == TroopType.Z_Bulldogbie).ToArray();
            Assert.Equal(2, dogs.Length);
            // 5 damage each removes both dogs before the fight proper.
            foreach (Troop dog in dogs) dog.damageable.ReceiveDamage(new[] { new Damage { amount = 5 } }, null, TeamID.Player1, null);

            GameRun.Until(() => tommy.troopState == TroopState.Torpedo, 300);
            GameRun.Frames(1);
            Transform torpedo = GameObject.Find("Torpedo(Clone)").transform;
            // The torpedo comes up at the player's x and at y -0.5, with its scale flipped in x,
            // and it takes the player from 10 to 7.
            Assert.True(new Vector2(player.transform.position.x, -0.5f) == (Vector2)torpedo.position);
            Assert.True(torpedo.localScale.x < 0);
            GameRun.Until(() => tommy.troopState == TroopState.WaitingEndOfAttack, 100);
            Assert.Equal(7, player.health);
            GameRun.Until(() => tommy.troopState == TroopState.Idle, 100);

            player.transform.position = new Vector3(15, 0.3f, 0);
            GameRun.Until(() => tommy.troopState == TroopState.Call, 600);
            GameRun.Frames(1);
            Projectile bullet = Shoot(tommy.transform.position + Vector3.right * 3, tommy);
            // Fired from 3 units to Tommy's right during his call, the bullet switches to the
            // BadBoys' side and his health stays 50, so he deflected it.
            GameRun.Until(() => bullet.attackingTeam == TeamID.BadBoys, 50);
            Assert.Equal(50, tommy.damageable.health);
            KillReinforcements();
            GameRun.Until(() => tommy.troopState != TroopState.Call, 150);
            // After the call the same kind of shot hurts him and keeps its Player1 side.
            bullet = Shoot(tommy.transform.position + Vector3.right * 3, tommy);
            GameRun.Until(() => tommy.damageable.health < 50, 50);
            Assert.Equal(TeamID.Player1, bullet.attackingTeam);

            DiesOnce(tommy, 50);
        }

        [Fact]
        public void FinalBossStandsAtAPointOfHisRoomStrikesShootsBurnsSlidesRisesToHisSecondStageAndDiesOnce()
        {
            FinalBoss boss = Boss<FinalBoss>("FinalBossArena");
            Damageable player = Object.FindObjectOfType<PlayerActionManager>().damageable;
            Room room = Object.FindObjectOfType<Room>();
            // The animator's weapon integer tells which attack runs; the test reads 0 as between
            // attacks.
            int Attack() => boss.animator.GetInteger(HashedParameters.I_WEAPON);
            Assert.Contains(boss.transform.position, room.auxiliarPlaceholders.Select(p => p.position));

            // Attacks 2, 3 and 6 follow in order, and each takes a point of the player's health:
            // below 10, then 9, then 8.
            GameRun.Until(() => Attack() == 2, 100);
            GameRun.Until(() => player.health < 10, 100);
            GameRun.Until(() => Attack() == 3, 100);
            GameRun.Until(() => player.health < 9, 100);
            GameRun.Until(() => Attack() == 6, 100);
            GameRun.Until(() => player.health < 8, 100);
            GameRun.Until(() => Attack() == 0, 100);
            Vector3 standing = boss.transform.position;
            // Attack 5 is the slide; when it ends he must stand on the other placeholder, and
            // Single requires exactly one placeholder away from where he stood.
            GameRun.Until(() => Attack() == 5, 1000);
            GameRun.Until(() => Attack() != 5, 200);
            Assert.Equal(room.auxiliarPlaceholders.Single(p => p.position != standing).position, boss.transform.position);

            var stepped = (SteppedDamageable)boss.damageable;
            stepped.ReceiveDamage(new[] { new Damage { amount = 30 } }, null, TeamID.Player1, null);
            // 30 damage ends the first stage: the step is 1 and health is back at 30 for the
            // second stage.
            Assert.Equal((1, 30), (stepped.currentStep, stepped.health));
            GameRun.Frames(1);
            // For a frame after the step the damageable is off, so he cannot be hurt while rising;
            // it must come back within 150 frames.
            Assert.False(stepped.enabled);
            GameRun.Until(() => stepped.enabled, 150);
            // In the second stage his body collider is off, and the Floating child's collider is
            // the one enabled.
            Assert.True(boss.transform.Find("Floating").GetComponent<Collider2D>().enabled);
            Assert.False(boss.GetComponent<Collider2D>().enabled);

            DiesOnce(boss, 30);
        }

        [Fact]
        public void FilthyFuhrerRestsForHisSecondsIdleAndWalksForHisSecondsWalking()
        {
            FilthyFuhrer fuhrer = Boss<FilthyFuhrer>("FilthyFuhrerArena");
            Object.FindObjectOfType<PlayerActionManager>().transform.position = new Vector3(15, 0.3f, 0);
            GameRun.Until(() => fuhrer.troopState == TroopState.Idle, 200);
            // InGameTime.time marks each state change, and the gaps must match secondsIdle and
            // secondsWalking to one decimal.
            float rest = InGameTime.time;
            GameRun.Until(() => fuhrer.troopState == TroopState.Moving, 200);
            float walk = InGameTime.time;
            GameRun.Until(() => fuhrer.troopState == TroopState.Idle, 200);
            Assert.Equal(fuhrer.secondsIdle, walk - rest, 1);
            Assert.Equal(fuhrer.secondsWalking, InGameTime.time - walk, 1);
        }

        [Fact]
        public void FilthyFuhrerShieldsOnOneHeavyHitOrAHitOnHisShieldButNotOnALightHitWhileCoolingDownOrCalling()
        {
            FilthyFuhrer fuhrer = Boss<FilthyFuhrer>("FilthyFuhrerArena");
            Object.FindObjectOfType<PlayerActionManager>().transform.position = new Vector3(15, 0.3f, 0);
            GameRun.Frames(100);
            Hit(fuhrer.damageable, 6, Vector3.left);
            Assert.NotEqual(TroopState.Shield, fuhrer.troopState);
            Hit(fuhrer.damageable, 11, Vector3.left);
            Assert.Equal(TroopState.Shield, fuhrer.troopState);

            GameRun.Until(() => fuhrer.troopState != TroopState.Shield, 100);
            // Right after a shield, a hit on the shield itself does nothing; 110 frames (2.2 s)
            // later the same hit raises it again.
            Hit(fuhrer.shieldDamageable, 1, Vector3.left);
            Assert.NotEqual(TroopState.Shield, fuhrer.troopState);
            GameRun.Frames(110);
            Hit(fuhrer.shieldDamageable, 1, Vector3.left);
            Assert.Equal(TroopState.Shield, fuhrer.troopState);

            GameRun.Until(() => fuhrer.troopState == TroopState.Call, 400);
            // During the call even 20 damage does not bring up the shield.
            Hit(fuhrer.damageable, 20, Vector3.left);
            Assert.Equal(TroopState.Call, fuhrer.troopState);
        }

        [Fact]
        public void TommyTamersTorpedoTurnsToThePlayerAndRisesUnderTommyHimselfWhenNoGroundIsUnderThePlayer()
        {
            TommyTamer tommy = Boss<TommyTamer>("TommyTamerArena");
            Damageable player = Object.FindObjectOfType<PlayerActionManager>().damageable;
            foreach (Troop dog in Army.GetArmy(TeamID.BadBoys).troopsAliveList.Where(t => t.type == TroopType.Z_Bulldogbie).ToArray())
                dog.damageable.ReceiveDamage(new[] { new Damage { amount = 5 } }, null, TeamID.Player1, null);
            // At x = 25 there is no ground under the player, so the torpedo must come up under
            // Tommy pointing straight up and miss, leaving the player's health at 10.
            player.transform.position = new Vector3(25, 0.3f, 0);

            GameRun.Until(() => tommy.troopState == TroopState.Torpedo, 300);
            GameRun.Frames(1);
            Transform torpedo = GameObject.Find("Torpedo(Clone)").transform;
            Assert.Equal((tommy.transform.position, Vector3.up), (torpedo.position, torpedo.up));
            GameRun.Until(() => tommy.troopState == TroopState.WaitingEndOfAttack, 100);
            Assert.Equal(10, player.health);
        }

        [Fact]
        public void TommyTamersTorpedoFollowsThePlayerForItsTrackingTimeThenStaysSoHeCanDodgeIt()
        {
            TommyTamer tommy = Boss<TommyTamer>("TommyTamerArena");
            Damageable player = Object.FindObjectOfType<PlayerActionManager>().damageable;
            foreach (Troop dog in Army.GetArmy(TeamID.BadBoys).troopsAliveList.Where(t => t.type == TroopType.Z_Bulldogbie).ToArray())
                dog.damageable.ReceiveDamage(new[] { new Damage { amount = 5 } }, null, TeamID.Player1, null);
            GameRun.Until(() => tommy.troopState == TroopState.Torpedo, 300);
            GameRun.Frames(2);
            // Two frames into the torpedo the player moves to x = 2, and within 5 frames the
            // torpedo stands there.
            player.transform.position = new Vector3(2, 0.3f, 0);
            GameRun.Frames(5);
            Transform torpedo = GameObject.Find("Torpedo(Clone)").transform;
            Assert.Equal(2, torpedo.position.x, 2);

            GameRun.Frames(25);
            // When the player moves again, 32 frames after the torpedo began, the torpedo stays at
            // x = 2 and he loses no health, so its tracking had already ended.
            player.transform.position = new Vector3(6, 0.3f, 0);
            GameRun.Until(() => tommy.troopState == TroopState.WaitingEndOfAttack, 100);
            Assert.Equal(2, torpedo.position.x, 2);
            Assert.Equal(10, player.health);
        }

        [Fact]
        public void FinalBossFightsCloseAtOnceThrowsHisTentacleOnlyWithinItsReachAndIgnoresTheStageEventInHisFirstStage()
        {
            FinalBoss boss = Boss<FinalBoss>("FinalBossArena");
            Damageable player = Object.FindObjectOfType<PlayerActionManager>().damageable;
            int Attack() => boss.animator.GetInteger(HashedParameters.I_WEAPON);
            // 1.5 ahead and 0.7 below puts the player in close reach, and attack 1 must come
            // within 10 frames.
            player.transform.position = boss.transform.position + boss.transform.right * 1.5f + Vector3.down * 0.7f;
            GameRun.Until(() => Attack() == 1, 10);
            GameRun.Until(() => player.health < 10, 10);
            // The stage event fired by hand during the first stage must leave currentStep at 0.
            boss.CustomAnimationEvent();
            Assert.Equal(0, ((SteppedDamageable)boss.damageable).currentStep);

            HookWeapon tentacle = boss.GetComponentInChildren<HookWeapon>();
            // At 9 units he still runs attack 6, but once back at 0 he stays there for 60 frames
            // and the HookWeapon does not attack.
            player.transform.position = boss.transform.position + boss.transform.right * 9 + Vector3.down * 0.7f;
            GameRun.Until(() => Attack() == 6, 300);
            GameRun.Until(() => Attack() == 0, 100);
            GameRun.Frames(60);
            Assert.Equal(0, Attack());
            Assert.False(tentacle.isAttacking);

            int health = player.health;
            // At 4 units attack 4 comes and hurts the player.
            player.transform.position = boss.transform.position + boss.transform.right * 4 + Vector3.down * 0.7f;
            GameRun.Until(() => Attack() == 4, 100);
            GameRun.Until(() => player.health < health, 100);
        }

        [Fact]
        public void AFinalBossTakenBackFromThePoolGetsTheBonusForBossesKilledOnceSplitAcrossHisStages()
        {
            FinalBoss boss = Boss<FinalBoss>("FinalBossArena");
            BossCodeSpawner spawner = Object.FindObjectOfType<BossCodeSpawner>();
            (int, int) StagesHealth()
            {
                // Each call finds the active FinalBoss again, because the CreateBoss at the end of
                // the previous call put out the next one.
                boss = Object.FindObjectsOfType<FinalBoss>().Single(b => b.gameObject.activeInHierarchy);
                int first = boss.damageable.health;
                boss.damageable.ReceiveDamage(new[] { new Damage { amount = first } }, null, TeamID.Player1, null);
                GameRun.Frames(1);
                // Between stages his damageable is disabled, so the second-stage damage waits
                // until it is back on.
                GameRun.Until(() => boss.damageable.enabled, 150);
                int health = boss.damageable.health;
                boss.damageable.ReceiveDamage(new[] { new Damage { amount = health } }, null, TeamID.Player1, null);
                GameRun.Frames(5);
                spawner.CreateBoss();
                return (first, health);
            }
            // Stage totals are 60, 75 and 90: each boss already killed adds 15, split in two with
            // the odd point going to the second stage (7 + 8).
            Assert.Equal(new[] { (30, 30), (37, 38), (45, 45) }, new[] { StagesHealth(), StagesHealth(), StagesHealth() });
            Assert.Equal(3, GameSessionManager.instance.bossesKilled);
            Assert.Empty(EngineLoop.exceptions);
        }

        /// <summary>Each boss arena played from the host with its input file: the player's shots kill the boss, whose death
        /// sequence takes him and the player off.</summary>
        [Theory]
        [InlineData("BossArena", "BloodyBob", "arena-inputs.txt")]
        [InlineData("FilthyFuhrerArena", "FilthyFuhrer", "arena-inputs.txt")]
        [InlineData("ViciousVoltArena", "ViciousVolt", "arena-inputs.txt")]
        [InlineData("TommyTamerArena", "TommyTamer", "tommy-arena-inputs.txt")]
        public void EachBossFallsToThePlayersShotsFromTheStart(string arena, string boss, string inputs)
        {
            // 600 host frames of the arena with a fixed seed and its recorded inputs; the report
            // must name neither the boss's clone nor the player's position.
            string output = GameRun.RunHost("600", "--scene", arena, "--seed", "12345", "--inputs", "Bosses/" + inputs);
            Assert.Equal(1, GameSessionManager.instance.bossesKilled);
            Assert.DoesNotContain(boss + "(Clone)", output);
            Assert.DoesNotContain("Player 1 at", output);
            Assert.Empty(EngineLoop.exceptions);
        }

        /// <summary>The arena's input file (the player walks short of his reach and shoots): each of his attacks ends on his
        /// animation's event, so he goes on attacking, rises to his second stage and falls to the shots.</summary>
        [Fact]
        public void TheFinalBossAttacksAgainAndAgainUntilThePlayersShotsKillHim()
        {
            GameRun.Boot("FinalBossArena");
            // The inputs file is read from the test's output directory, under Resources/Bosses.
            var inputs = Host.Inputs.FromFile(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources", "Bosses", "finalboss-arena-inputs.txt"));
            FinalBoss boss = null;
            int attacks = 0, attack = 0;
            for (int f = 0; f < 800 && !(boss != null && boss.damageable.isDead); f++)
            {
                // The host runs one frame at a time, so the weapon number can be read after each
                // frame.
                Host.Start.Run(1, inputs);
                boss = boss ?? Object.FindObjectOfType<FinalBoss>();
                int now = boss == null ? 0 : boss.animator.GetInteger(HashedParameters.I_WEAPON);
                // An attack is counted when the number changes to a nonzero value: one held for
                // many frames counts once, and two back to back with no 0 between still count as
                // two.
                if (now != attack && now != 0) attacks++;
                attack = now;
            }
            Assert.True(boss.damageable.isDead);
            Assert.Equal(1, GameSessionManager.instance.bossesKilled);
            // Between 3 and 20 attacks means he keeps attacking through the fight without
            // restarting an attack every frame.
            Assert.InRange(attacks, 3, 20);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
