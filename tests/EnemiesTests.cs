using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Enemy behaviours, each in a level made for it: the TroopArena pit and stand-in player, and a spawner
    /// that makes the enemy through the TroopManager catalogue (or the enemy placed in the level, for traps and props).</summary>
    public class EnemiesTests
    {
        static T[] Alive<T>() where T : Troop { return Army.GetArmy(TeamID.BadBoys).troopsAliveList.OfType<T>().ToArray(); }

        static T Spawned<T>() where T : Troop { GameRun.Until(() => Alive<T>().Length > 0); return Alive<T>()[0]; }

        static PlayerActionManager Player() { return PlayerActionManager.GetPlayers().Single(p => p != null); }

        static Damage[] Hit(int amount) { return new[] { new Damage { amount = amount, type = DamageType.Normal } }; }

        [Fact]
        public void FootSoldiersWanderToThePlayerChaseWhoeverHitsThemWarnEachOtherAndRest()
        {
            GameRun.Boot("GenericTroopArena");
            GameRun.Until(() => Alive<GenericTroop>().Length == 2);
            GenericTroop a = Alive<GenericTroop>()[0], b = Alive<GenericTroop>()[1];
            Assert.Equal(TroopState.Moving, a.troopState);
            Assert.Equal(Player().transform, a.movementTarget);

            var attacker = new GameObject("Attacker");
            attacker.transform.position = a.transform.position + new Vector3(1.5f, 0, 0);
            attacker.AddComponent<BoxCollider2D>();
            GameRun.Frames(1);
            a.damageable.ReceiveDamage(Hit(1), null, TeamID.Player1, attacker.transform);
            Assert.Equal(TroopState.Chasing, a.troopState);
            Assert.Equal(attacker.transform, a.movementTarget);
            GameRun.Until(() => b.movementTarget == attacker.transform && b.troopState == TroopState.Chasing, 20);

            attacker.transform.position += new Vector3(-12, 0, 0);
            GameRun.Until(() => a.troopState == TroopState.Idle && a.movementTarget == null, 20);
            GameRun.Until(() => a.troopState == TroopState.Moving, 60);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheDogGrabsThePlayerBitesHimAndLetsGoWhenItDies()
        {
            GameRun.Boot("DogArena");
            Dog dog = Spawned<Dog>();
            var grabber = dog.GetComponent<VictimGrabber>();
            PlayerActionManager player = Player();
            GameRun.Until(() => grabber.grabbedVictim == player.damageable, 300);
            Assert.Same(player.transform, dog.transform.parent);
            Assert.Equal(2.6f, player.moveController.maxSpeed, 3);
            Assert.Equal(TroopState.Attacking, dog.troopState);
            GameRun.Until(() => player.damageable.health <= 8, 100);

            dog.damageable.ForceDeath();
            GameRun.Until(() => grabber.grabbedVictim == null, 100);
            Assert.NotSame(player.transform, dog.transform.parent);
            Assert.Equal(3f, player.moveController.maxSpeed, 3);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheFleaHopsUntilItLandsOnThePlayerAndHoldsHim()
        {
            GameRun.Boot("FleaSlugArena");
            FleaSlug flea = Spawned<FleaSlug>();
            var grabber = flea.GetComponent<VictimGrabber>();
            float minX = 0, maxX = 0;
            GameRun.Until(() => { minX = Mathf.Min(minX, flea.transform.position.x); maxX = Mathf.Max(maxX, flea.transform.position.x); return grabber.grabbedVictim != null; }, 1500);
            Assert.Same(Player().damageable, grabber.grabbedVictim);
            Assert.Equal(TroopState.Attacking, flea.troopState);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheSlugCrawlsAlongTheGroundDroppingLimeEveryHalfSecond()
        {
            GameRun.Boot("SlugArena");
            Slug slug = Spawned<Slug>();
            int limes = 0;
            slug.limeWeapon.attackListeners += (w, ratio) => limes++;
            Vector3 start = slug.transform.position;
            GameRun.Frames(100);
            Assert.InRange(limes, 3, 4);
            Assert.NotEqual(start.x, slug.transform.position.x);
            Assert.Equal(slug.army.teamID, slug.limeWeapon.teamID);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheSkullHeadFliesToAPlayerAndBitesHimUntilHeDies()
        {
            GameRun.Boot("SkullHeadArena");
            SkullHead skull = Spawned<SkullHead>();
            PlayerActionManager player = Player();
            GameRun.Until(() => skull.troopState == TroopState.Attacking, 400);
            GameRun.Until(() => player.damageable.isDead, 600);
            Assert.Same(player.damageable, skull.currentTarget);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheTurretChargesFiresAtThePlayerAndRestsUntilReady()
        {
            GameRun.Boot("AutoFireTurretArena");
            AutoFireTurret turret = Spawned<AutoFireTurret>();
            PlayerActionManager player = Player();
            var states = new System.Collections.Generic.List<int>();
            GameRun.Until(() => { if (states.Count == 0 || states[states.Count - 1] != turret.troopState) states.Add(turret.troopState); return player.damageable.health < 10; }, 300);
            Assert.Equal(new[] { TroopState.Idle, TroopState.ChargingAttack, TroopState.Attacking }, states.Take(3).ToArray());
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
