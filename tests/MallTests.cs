using System.Linq;
using UnityEngine;
using Vectrosity;
using Xunit;

namespace Game.Tests
{
    /// <summary>The Mall test level: a street built by the mall randomizer at x -20 (an entrance, three cells of 10 units
    /// drawn from a lot (a room) with a house, a spawner slot and a supply beacon, and a store whose counter gets the target, an exit), its basement cells the
    /// safe area of the atomic bomb launched at each 2 s stage (1 s to explode, 0.5 s of hazard), and the single player
    /// (click Single) spawned in the entrance at x -18.</summary>
    public class MallTests
    {
        [Fact]
        public void TheStreetIsBuiltWithHousesAndShelterAndTheBombKillsThePlayerOutsideIt()
        {
            GameRun.Boot("Mall");
            GameRun.Click("Single");
            var street = Object.FindObjectOfType<MallLevelRandomizer>();
            GameRun.Until(() => street.progress == 1f, 30);
            Assert.Equal(new[] { -10f, 0f, 10f }, street.basementCells.Select(c => c.transform.position.x));
            var store = (MallCell)Assert.Single(street.basementCells, c => ((MallCell)c).isMallCell);
            // The target randomizer puts the target on the store's counter, the resources one a health item on one lot.
            ResourceBeacon counter = store.GetComponentInChildren<ResourceBeacon>();
            Assert.Equal(counter.transform.position, counter.resourceCreated.transform.position);
            Assert.Equal("Target(Clone)", counter.resourceCreated.name);
            Assert.Single(street.GetComponentsInChildren<ResourceBeacon>(), b => !b.isFree && b.resourceCreated.GetComponent<HealthItem>() != null);
            Assert.Equal(20f, street.GetComponentsInChildren<MallCell>().Last().transform.position.x);
            foreach (HouseBuilder lot in street.GetComponentsInChildren<HouseBuilder>())
            {
                RoomCell[] house = lot.GetComponentsInChildren<RoomCell>().Where(c => !(c is MallCell)).ToArray();
                Assert.InRange(house.Length, 3, 4);     // the base and two or three floors, each on the one below
                Assert.All(house, (c, i) => Assert.Equal(new Vector3(lot.transform.position.x, 2 + 3 * i, 0), c.transform.position));
                Assert.Equal(new Vector3(lot.transform.position.x + 2, -1.5f, 0), lot.GetComponentInChildren<TroopSpawner>().transform.position);
                Assert.Null(lot.transform.Find("Slot"));
                // The lot's room holds its house's generator (on the base) as soon as it is built (not only once it starts).
                Assert.Equal(new[] { house[0].GetComponent<EnemyGenerator>() }, lot.GetComponent<Room>().generators);
            }
            GameRun.Until(() => LevelManager.instance.started, 30);

            // The basement cells (x -15..15) are the launcher's nuke-safe area, drawn while a bomb falls.
            PlayerDetector shelter = GameObject.Find("Shelter").GetComponent<PlayerDetector>();
            Bounds safe = shelter.GetBoundsForFirstArea();
            Assert.Equal(new Vector3(-15, -2, 0), safe.min);
            Assert.Equal(new Vector3(15, 2, 0), safe.max);
            VectorLine zone = GameObject.Find("SafeZone").GetComponent<VectorObject2D>().vectorLine;
            Assert.False(zone.active);
            GameRun.Until(() => Object.FindObjectOfType<AtomicBomb>() != null, 150);
            AtomicBomb bomb = Object.FindObjectOfType<AtomicBomb>();
            Assert.True(zone.active);
            Assert.Equal(new Vector3(15, 2, 0), zone.points3[2]);

            // The player, out in the entrance, runs into the street as the bomb falls and lives; back out, the next bomb kills him.
            PlayerActionManager player = PlayerActionManager.GetPlayers().Single();
            Assert.Equal(new Vector3(-18, -1.2f, 0), player.transform.position);
            Walk(1, () => shelter.arePlayersDetected);
            GameRun.Until(() => bomb.state == AtomicBomb.BombState.Recovering, 150);
            Assert.False(player.damageable.isDead);
            GameRun.Frames(1);
            Assert.False(zone.active);

            Walk(-1, () => !shelter.arePlayersDetected);
            GameRun.Until(() => player.damageable.isDead, 150);
            Assert.Equal(LevelManager.CompletionType.DEAD, LevelManager.instance.result);
            Assert.Empty(EngineLoop.exceptions);
        }

        /// <summary>The player walks (move axis) one way until the condition holds.</summary>
        static void Walk(float direction, System.Func<bool> until)
        {
            Rewired.ReInput.SetAxis(0, 0, direction);
            GameRun.Until(until, 150);
            Rewired.ReInput.SetAxis(0, 0, 0);
        }
    }
}
