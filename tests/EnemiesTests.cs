/*
 * Drives each enemy or prop through its own arena scene and checks its behaviour from outside. A
 * test boots the scene, usually through Play so that the player spawns, then waits with
 * GameRun.Until for the enemy to appear in the BadBoys army. It then feeds axis and button input
 * through Rewired.ReInput and runs frames until a state, target, position or health value changes.
 * Traps and props are fetched from the level with FindObjectOfType or GameObject.Find instead of
 * through the army. Every test ends by asserting that EngineLoop.exceptions is empty, so an
 * exception thrown inside any frame fails the test even when the behaviour itself looked right.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Enemy behaviours, each in a level made for it: the TroopArena pit, the player its single-player choice spawns, and a spawner
    /// that makes the enemy through the TroopManager catalogue (or the enemy placed in the level, for traps and props).</summary>
    public class EnemiesTests
    {
        /// <summary>
        /// Reads the BadBoys army's troopsAliveList afresh on every call and keeps only troops of
        /// type T, returning a new array. It can be empty before the spawner has run, so callers
        /// query it again each frame instead of holding on to one result.
        /// </summary>
        static T[] Alive<T>() where T : Troop { return Army.GetArmy(TeamID.BadBoys).troopsAliveList.OfType<T>().ToArray(); }

        /// <summary>
        /// Runs frames until at least one T is alive, then returns the first in list order. Until
        /// throws after its default 600 frames, so an arena that never spawns the enemy fails here
        /// rather than with a null reference later on.
        /// </summary>
        static T Spawned<T>() where T : Troop { GameRun.Until(() => Alive<T>().Length > 0); return Alive<T>()[0]; }

        /// <summary>
        /// Single throws unless exactly one non-null player is listed, so this helper suits
        /// single-player arenas only.
        /// </summary>
        static PlayerActionManager Player() { return PlayerActionManager.GetPlayers().Single(p => p != null); }

        /// <summary>Boots a level and clicks its single-player choice, as `5 click Single` does.</summary>
        internal static void Play(string scene)
        {
            GameRun.Boot(scene);
            // Three frames run between boot and click. Click looks the Single button up by name
            // and throws if no object of that name exists yet.
            GameRun.Frames(3);
            GameRun.Click("Single");
        }

        [Fact]
        public void FootSoldiersWanderToThePlayerChaseHimWhenHeShootsOneAtRestWarnEachOtherAndRestWhenHeRunsOff()
        {
            Play("GenericTroopArena");
            // Two foot soldiers are expected, both targeting the player's transform. The first
            // must already be Moving, which is the state the later steps start from.
            GameRun.Until(() => Alive<GenericTroop>().Length == 2);
            PlayerActionManager player = Player();
            Assert.All(Alive<GenericTroop>(), t => Assert.Equal(player.transform, t.movementTarget));
            Assert.Equal(TroopState.Moving, Alive<GenericTroop>()[0].troopState);

            // He steps back, out of their reach before they rest, and turns to them.
            Rewired.ReInput.SetAxis(0, 0, 1);
            GameRun.Frames(5);
            // The small reverse push after five forward frames is what turns him to face them. The
            // axis is then zeroed so he stands still while the soldiers settle.
            Rewired.ReInput.SetAxis(0, 0, -0.2f);
            GameRun.Frames(2);
            Rewired.ReInput.SetAxis(0, 0, 0);
            // Up to 300 frames are allowed for both soldiers to reach Idle. The shot comes only
            // after this, since the test is about hitting one of them while it is at rest.
            GameRun.Until(() => Alive<GenericTroop>().All(t => t.troopState == TroopState.Idle), 300);
            GameRun.Press(0, ActionKey.Shot);
            GameRun.Until(() => Alive<GenericTroop>().Any(t => t.damageable.health < 3), 20);
            // Health below 3 marks the soldier the bullet hit. Single throws unless exactly one is
            // hurt, so a shot that struck both or neither fails here.
            GenericTroop hit = Alive<GenericTroop>().Single(t => t.damageable.health < 3), other = Alive<GenericTroop>().Single(t => t != hit);
            Assert.Equal(TroopState.Chasing, hit.troopState);
            Assert.Equal(player.transform, hit.movementTarget);
            // The unhit soldier need not switch at once: it has up to 20 frames to take the player
            // as its target and start chasing, which is the warning passing between them.
            GameRun.Until(() => other.movementTarget == player.transform && other.troopState == TroopState.Chasing, 20);

            Rewired.ReInput.SetAxis(0, 0, 1);
            // Walking forward for up to 200 frames takes him far enough that the hit soldier gives
            // up, dropping its target and going Idle. Once he stops, it must be Moving again
            // within 60 frames.
            GameRun.Until(() => hit.troopState == TroopState.Idle && hit.movementTarget == null, 200);
            Rewired.ReInput.SetAxis(0, 0, 0);
            GameRun.Until(() => hit.troopState == TroopState.Moving, 60);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheDogGrabsThePlayerBitesHimAndLetsGoWhenHeShakesItOff()
        {
            Play("DogArena");
            Dog dog = Spawned<Dog>();
            var grabber = dog.GetComponent<VictimGrabber>();
            PlayerActionManager player = Player();
            // The player's maxSpeed is read before the grab. This lets the asserts check that the
            // grab lowers it by exactly 0.4 and that the release restores it, both to three
            // decimal places.
            float speed = player.moveController.maxSpeed;
            GameRun.Until(() => grabber.grabbedVictim == player.damageable, 300);
            // While it holds him, the dog is parented to the player's transform and so moves with
            // him. The release must undo this parenting.
            Assert.Same(player.transform, dog.transform.parent);
            Assert.Equal(speed - 0.4f, player.moveController.maxSpeed, 3);
            Assert.Equal(TroopState.Attacking, dog.troopState);
            // Waiting until health is 8 or below proves that the bites deal damage before the
            // escape begins.
            GameRun.Until(() => player.damageable.health <= 8, 100);

            // He turns from side to side until the dog lets go.
            var released = new System.Collections.Generic.List<VictimGrabber.ReleaseReason>();
            // Only calls whose let flag is true are recorded. The final assert therefore sees
            // exactly one release, with reason VictimEscaped, and nothing for the grab that came
            // before.
            grabber.victimListeners += (g, victim, let, reason) => { if (let) released.Add(reason); };
            int turns = 0;
            // Each turn lasts three frames with the axis flipped: turn 0 pushes -1, turn 1 pushes
            // +1, and so on. The loop stops after eight turns or as soon as grabbedVictim is null.
            // A release during the sixth turn leaves turns at 6 after its increment, which is the
            // count asserted below.
            for (; turns < 8 && grabber.grabbedVictim != null; turns++)
            {
                Rewired.ReInput.SetAxis(0, 0, turns % 2 == 0 ? -1 : 1);
                GameRun.Frames(3);
            }
            Rewired.ReInput.SetAxis(0, 0, 0);
            Assert.Equal(new[] { VictimGrabber.ReleaseReason.VictimEscaped }, released);
            Assert.Equal(6, turns);
            Assert.NotSame(player.transform, dog.transform.parent);
            Assert.Equal(speed, player.moveController.maxSpeed, 3);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheFleaHopsUntilItLandsOnThePlayerAndHoldsHim()
        {
            Play("FleaSlugArena");
            FleaSlug flea = Spawned<FleaSlug>();
            var grabber = flea.GetComponent<VictimGrabber>();
            float minX = 0, maxX = 0;
            // The condition records the flea's lowest and highest x on every frame until
            // grabbedVictim is set. Up to 1500 frames are allowed for its hops to land it on the
            // player.
            GameRun.Until(() => { minX = Mathf.Min(minX, flea.transform.position.x); maxX = Mathf.Max(maxX, flea.transform.position.x); return grabber.grabbedVictim != null; }, 1500);
            // The victim held must be the player's own damageable and not some other object in the
            // arena.
            Assert.Same(Player().damageable, grabber.grabbedVictim);
            Assert.Equal(TroopState.Attacking, flea.troopState);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Theory]
        [InlineData("DogArena")]
        [InlineData("FleaSlugArena")]
        public void CrouchedShotsBringDownTheDogAndTheFleaSlugBeforeTheyReachThePlayer(string scene)
        {
            // The arenas' shooting inputs: the player turns to the foe, crouches and fires every 10 frames.
            GameRun.Boot(scene, 5);
            // Boots with seed 5 instead of going through Play, and from here the lines of the
            // input file drive the player.
            Host.Inputs inputs = GameRun.Inputs("EnemyArena/shoot-inputs.txt");
            // Twenty scripted frames run first so the foe can spawn. The same inputs object is
            // passed to both Run calls.
            Host.Start.Run(20, inputs);
            // Spawned<Troop> accepts any BadBoys troop, because the foe here is a Dog in one arena
            // and a FleaSlug in the other.
            Troop foe = Spawned<Troop>();
            Host.Start.Run(180, inputs);
            Assert.True(foe.damageable.isDead);
            Assert.Empty(Alive<Troop>());
            // Health still at 10, the value the other tests treat as untouched, means the foe died
            // before it ever hurt him.
            Assert.Equal(10, Player().damageable.health);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheSlugCrawlsAlongTheGroundDroppingLimeEveryHalfSecond()
        {
            Play("SlugArena");
            Slug slug = Spawned<Slug>();
            int limes = 0;
            // Each attack of the lime weapon raises the counter. The listener is attached only
            // after Spawned, so any drop made before that moment is not counted.
            slug.limeWeapon.attackListeners += (w, ratio) => limes++;
            Vector3 start = slug.transform.position;
            GameRun.Frames(100);
            // The 100 frames must yield 3 or 4 drops. The range allows for where the window
            // happens to fall within the slug's drop cycle.
            Assert.InRange(limes, 3, 4);
            Assert.NotEqual(start.x, slug.transform.position.x);
            // The lime weapon must carry the same team ID as the slug's army.
            Assert.Equal(slug.army.teamID, slug.limeWeapon.teamID);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheSkullHeadFliesToAPlayerAndBitesHimUntilHeDies()
        {
            Play("SkullHeadArena");
            SkullHead skull = Spawned<SkullHead>();
            PlayerActionManager player = Player();
            // The two waits run one after the other: up to 400 frames to reach Attacking, then up
            // to 600 more for the player to die. A slow approach therefore does not eat into the
            // biting time.
            GameRun.Until(() => skull.troopState == TroopState.Attacking, 400);
            GameRun.Until(() => player.damageable.isDead, 600);
            // This is checked after the death, so the skull must still hold the dead player's
            // damageable as its currentTarget.
            Assert.Same(player.damageable, skull.currentTarget);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheTurretChargesFiresAtThePlayerAndRestsUntilReady()
        {
            Play("AutoFireTurretArena");
            AutoFireTurret turret = Spawned<AutoFireTurret>();
            PlayerActionManager player = Player();
            var states = new System.Collections.Generic.List<int>();
            // On each frame the condition appends troopState only when it differs from the last
            // recorded value. This builds the ordered list of distinct states up to the player's
            // first loss of health.
            GameRun.Until(() => { if (states.Count == 0 || states[states.Count - 1] != turret.troopState) states.Add(turret.troopState); return player.damageable.health < 10; }, 300);
            // Only the first three states are compared, so any state that follows Attacking does
            // not affect the result.
            Assert.Equal(new[] { TroopState.Idle, TroopState.ChargingAttack, TroopState.Attacking }, states.Take(3).ToArray());
            Assert.Empty(EngineLoop.exceptions);
        }
    

        [Fact]
        public void TheSmashaLowersOverThePlayerDropsCrushingHimShakesTheCameraAndRisesBack()
        {
            Play("SmashaArena");
            // The Smasha is taken from the level directly rather than through Spawned, so its
            // position and state are read before it ever moves.
            Smasha smasha = Object.FindObjectOfType<Smasha>();
            PlayerActionManager player = Player();
            Vector3 start = smasha.transform.position;
            Assert.Equal(-0.5f, smasha.landingPosition.y, 3);
            var states = new System.Collections.Generic.List<int> { smasha.troopState };
            // The list starts with the current state, and each frame adds troopState only when it
            // changes. The loop ends after 300 frames or once seven states are recorded, the
            // length of the full cycle asserted next.
            for (int f = 0; f < 300 && states.Count < 7; f++) { GameRun.Frames(1); if (states.Count == 0 || states[states.Count - 1] != smasha.troopState) states.Add(smasha.troopState); }
            Assert.Equal(new[] { TroopState.Idle, TroopState.Moving, TroopState.WaitingBeforeAttack, TroopState.Attacking, TroopState.WaitingEndOfAttack, TroopState.Rising, TroopState.Idle }, states);
            Assert.True(player.damageable.isDead);
            // The test checks for a parent on the main camera's transform after the drop, to
            // confirm the camera shake.
            Assert.NotNull(Camera.main.transform.parent);
            // After Rising, the Smasha must be back at its starting height to three decimal
            // places.
            Assert.Equal(start.y, smasha.transform.position.y, 3);
            // Fifty more frames with the player dead must leave it Idle, so it does not begin
            // another drop.
            GameRun.Frames(50);
            Assert.Equal(TroopState.Idle, smasha.troopState);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheWanderingEyeSeesThePlayerInItsConeNarrowsItAsItChargesAndFiresItsBeam()
        {
            Play("WanderingEyeArena");
            // The seed is set after Play, so it replaces Boot's seed 12345 for this test's later
            // random draws.
            Random.InitState(3);
            WanderingEye eye = Spawned<WanderingEye>();
            PlayerActionManager player = Player();
            Vector3 spawnedAt = eye.transform.position;
            // Right after spawning, the player must be outside the eye's view, so any sighting
            // later on has to follow its movement.
            Assert.False(eye.CanSee(player.transform));
            int shots = 0;
            // narrowest starts at the initial field of view and keeps the minimum seen each frame.
            // The assert of 15 then checks how far the cone closed during the charge.
            float narrowest = eye.fieldOfView;
            eye.weapon.attackListeners += (w, ratio) => shots++;
            GameRun.Until(() => { narrowest = Mathf.Min(narrowest, eye.fieldOfView); return player.damageable.health < 10; }, 600);
            // Exactly one beam shot may have fired by the frame the player's health first drops
            // below 10.
            Assert.Equal(1, shots);
            Assert.NotEqual(spawnedAt, eye.transform.position);
            Assert.Equal(15f, narrowest, 1);
            Assert.True(eye.CanSee(player.transform));
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void UnseenTheWanderingEyeRoamsToOneNewPointEachCycleOnceItsFirstCycleRunsOut()
        {
            Play("WanderingEyeArena");
            WanderingEye eye = Spawned<WanderingEye>();
            PlayerActionManager player = Player();
            // He runs off the far end of the floor, behind the eye and beyond the camera's view that it roams.
            Rewired.ReInput.SetAxis(0, 0, -1);
            // He runs left until his x is below -26, within 400 frames, and must still be alive
            // when he stops.
            GameRun.Until(() => player.transform.position.x < -26, 400);
            Rewired.ReInput.SetAxis(0, 0, 0);
            Assert.False(player.damageable.isDead);
            var seek = eye.GetComponent<SteeringSeek>();
            // The first 700 frames are not counted, so only the cycles after the first one are
            // measured.
            GameRun.Frames(700);
            // Arriving starts a cycle each frame the eye is on its point; the first to run out stops the others.
            int moves = 0;
            Vector3 point = seek.targetPos;
            // A move is counted on each frame where the seek target differs from the last recorded
            // point. Between 1 and 3 moves over the 1200 frames are accepted.
            for (int f = 0; f < 1200; f++) { GameRun.Frames(1); if (seek.targetPos != point) { moves++; point = seek.targetPos; } }
            Assert.InRange(moves, 1, 3);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void MiceRunBetweenTheWallsAndOneAtATimeHidesInTheHoleAndComesBackOut()
        {
            GameRun.Boot("MouseArena");
            // No choice is clicked here. The two mice and the hole are found as objects of the
            // scene after a single frame.
            GameRun.Frames(1);
            MouseProp[] mice = Object.FindObjectsOfType<MouseProp>();
            var hole = Object.FindObjectOfType<MouseHole>();
            Assert.Equal(2, mice.Length);
            int hides = 0, turns = 0;
            // Each mouse's starting y rotation is kept, and any later change counts as a turn. At
            // least four turns over the run means the mice keep reversing between the walls.
            float[] facing = mice.Select(m => m.transform.eulerAngles.y).ToArray();
            // hiding holds each mouse's Hide state from the previous frame, so a hide is counted
            // once, on the frame it begins.
            bool[] hiding = new bool[2];
            for (int f = 1; f <= 1500; f++)
            {
                GameRun.Frames(1);
                for (int i = 0; i < 2; i++)
                {
                    // On every frame both mice must stay within an x range of -4.5 to 4.5.
                    Assert.InRange(mice[i].transform.position.x, -4.5f, 4.5f);
                    if (mice[i].transform.eulerAngles.y != facing[i]) { turns++; facing[i] = mice[i].transform.eulerAngles.y; }
                    // The hide and show clips end with the animation's event, which moves the mouse on.
                    bool hide = mice[i].GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Hide");
                    if (hide && !hiding[i])
                    {
                        hides++;
                        // A mouse entering Hide must be exactly at the hole's x, and the hole must
                        // refuse the other mouse while this one hides, which is the one-at-a-time
                        // rule.
                        Assert.Equal(hole.transform.position.x, mice[i].transform.position.x);
                        Assert.False(hole.HideMouse(mice[1 - i]));
                    }
                    hiding[i] = hide;
                }
            }
            // Over the 1500 frames, between 2 and 10 hides are accepted.
            Assert.InRange(hides, 2, 10);
            Assert.True(turns >= 4);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheCarriedCrateGoesLimpInHisHandsAndLeavesThemWhenItBreaks()
        {
            GameRun.Boot("CarrierArena");
            // Single is clicked immediately after boot with no frames in between, and five frames
            // then pass before player 1 is looked up by ID.
            GameRun.Click("Single");
            GameRun.Frames(5);
            PlayerActionManager player = PlayerActionManager.GetPlayerForID(1);
            var crate = GameObject.Find("Crate");
            // Pressing Use picks up the crate. While it is carried, the asserts require it to be
            // parented to the muzzle, kinematic and a trigger.
            GameRun.Press(0, ActionKey.Use);
            Assert.True(player.isCarryingItem);
            Assert.Same(player.weaponMuzzle, crate.transform.parent);
            Assert.Equal(RigidbodyType2D.Kinematic, crate.GetComponent<Rigidbody2D>().bodyType);
            Assert.True(crate.GetComponent<BoxCollider2D>().isTrigger);

            var other = new GameObject("Other").AddComponent<GenericCarrier>();
            // A second carrier on a fresh object must be refused while the player still holds the
            // crate.
            Assert.False(other.PickUpItem(crate.GetComponent<GenericPortableItem>()));
            // Two points of damage from BadBoys break the crate. It must then be dropped,
            // unparented, and back to a dynamic, non-trigger body.
            crate.GetComponent<Damageable>().ReceiveDamage(new[] { new Damage { amount = 2 } }, null, TeamID.BadBoys, null);
            Assert.False(player.isCarryingItem);
            Assert.Null(crate.transform.parent);
            Assert.Equal(RigidbodyType2D.Dynamic, crate.GetComponent<Rigidbody2D>().bodyType);
            Assert.False(crate.GetComponent<BoxCollider2D>().isTrigger);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheBunnyCellCrawlsToThePlayerGrabsHimBlowsItsBombThenRepairsAHurtAlly()
        {
            Play("BunnyCellArena");
            BunnyCell bunny = Spawned<BunnyCell>();
            PlayerActionManager player = Player();
            var grabber = bunny.GetComponent<VictimGrabber>();
            GameRun.Until(() => grabber.grabbedVictim == player.damageable, 300);
            Assert.Equal(TroopState.Attacking, bunny.troopState);
            Assert.Same(player.transform, bunny.transform.parent);
            // The grab alone leaves health at 10. The death that follows must come within 100
            // frames.
            Assert.Equal(10, player.damageable.health);
            GameRun.Until(() => player.damageable.isDead, 100);
            // After the player dies, the bunny must return to Moving and no longer hold any
            // victim.
            GameRun.Until(() => bunny.troopState == TroopState.Moving, 100);
            Assert.Null(grabber.grabbedVictim);

            // The ally is built by hand: a Damageable with a box collider, placed 1.5 units along
            // the bunny's right, with 30 as its initial health and 5 as its current health.
            var ally = new GameObject("Ally").AddComponent<Damageable>();
            ally.gameObject.AddComponent<BoxCollider2D>();
            ally.transform.position = bunny.transform.position + bunny.transform.right * 1.5f;
            ally.initialHealth = 30;
            ally.SetCurrentHealth(5);
            GameRun.Until(() => bunny.troopState == TroopState.Repairing, 20);
            // The bunny must start Repairing within 20 frames and return to Moving within 100
            // more, by which point the ally must be back at 30.
            GameRun.Until(() => bunny.troopState == TroopState.Moving, 100);
            Assert.Equal(30, ally.health);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheTopDownTurretTurnsToThePlayerShowsThatFrameAndFiresUntilHeLeavesItsCircle()
        {
            Play("TopDownTurretArena");
            TopDownTurret turret = Spawned<TopDownTurret>();
            PlayerActionManager player = Player();
            int shots = 0;
            turret.weapon.attackListeners += (w, ratio) => shots++;
            GameRun.Until(() => player.damageable.health < 9, 300);
            Assert.Equal(TroopState.Attacking, turret.troopState);
            // The turret's z angle, to one decimal, and the animator's orientation integer are
            // compared with fixed values for where the player stands in this arena.
            Assert.Equal(325.98f, turret.lookAtPosition.transformToRotate.eulerAngles.z, 1);
            Assert.Equal(1, turret.GetComponent<Animator>().GetInteger(TopDownTurret.hashed_I_Orientation));

            Rewired.ReInput.SetAxis(0, 0, 1);
            // Moving right until the turret goes Idle takes him out of its circle. The shot count
            // is then frozen, and 60 more frames must add none.
            GameRun.Until(() => turret.troopState == TroopState.Idle, 100);
            Rewired.ReInput.SetAxis(0, 0, 0);
            int fired = shots;
            GameRun.Frames(60);
            Assert.Equal(fired, shots);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheRailingsTurretRidesItsRailInBurstsFiringDownOnThePlayer()
        {
            Play("RailingsTurretArena");
            RailingsTurret turret = Object.FindObjectOfType<RailingsTurret>();
            PlayerActionManager player = Player();
            // The first wait for Idle lets any start-up state pass, so the following
            // Attacking-to-Idle span is exactly one burst.
            GameRun.Until(() => turret.troopState == TroopState.Idle, 150);
            GameRun.Until(() => turret.troopState == TroopState.Attacking, 100);
            float from = turret.transform.position.x;
            GameRun.Until(() => turret.troopState == TroopState.Idle, 150);
            float stop = turret.transform.position.x;
            // One burst must carry the turret more than 2 units to the right. Ten frames later it
            // must not have moved, and its height stays at 3.
            Assert.True(stop > from + 2);
            GameRun.Frames(10);
            Assert.Equal(stop, turret.transform.position.x);
            Assert.Equal(3f, turret.transform.position.y);
            GameRun.Until(() => player.damageable.health < 10, 400);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void PropsActAroundThePlayerTheBirdFliesOffTheSignBlinksWhileHeIsNearAndAFastContainerHitsHim()
        {
            Play("PropsArena");
            PlayerActionManager player = Player();
            GameObject bird = GameObject.Find("Bird"), light = GameObject.Find("Light");
            Vector3 perch = bird.transform.position;
            int blinks = 0;
            bool wasOn = true;
            // Each change of the light's active state, starting from on, is counted until four
            // changes happen within 60 frames. By then the bird must have risen more than 0.5
            // above its perch.
            GameRun.Until(() => { if (light.activeSelf != wasOn) { blinks++; wasOn = light.activeSelf; } return blinks >= 4; }, 60);
            Assert.True(bird.transform.position.y > perch.y + 0.5f);

            var container = GameObject.Find("Container").GetComponent<Rigidbody2D>();
            // At speed 1 the container leaves health at 10 after 30 frames. At speed 4 it must
            // bring health to exactly 8.
            container.velocity = new Vector2(1, 0);
            GameRun.Frames(30);
            Assert.Equal(10, player.damageable.health);
            container.velocity = new Vector2(4, 0);
            GameRun.Until(() => player.damageable.health == 8, 100);

            Rewired.ReInput.SetAxis(0, 0, 1);
            // Walking right past x 7 takes him away from the sign. Two frames later the light must
            // be on, and the bird's object must be destroyed within 100 frames.
            GameRun.Until(() => player.transform.position.x > 7, 100);
            Rewired.ReInput.SetAxis(0, 0, 0);
            GameRun.Frames(2);
            Assert.True(light.activeSelf);
            GameRun.Until(() => bird == null, 100);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
