using System.Linq;
using UnityEngine;
using Vectrosity;
using Xunit;

namespace Game.Tests
{
    /// <summary>The Mall test level: a street built by the mall randomizer at x -20 (an entrance, three cells of 10 units
    /// drawn from a lot with a house and a spawner slot and a store holding the target, an exit), its basement cells the
    /// safe area of the atomic bomb launched at each 2 s stage (1 s to explode, 0.5 s of hazard), and the stand-in
    /// player in the street at x 3.</summary>
    public class MallTests
    {
        [Fact]
        public void TheStreetIsBuiltWithHousesAndShelterAndTheBombKillsThePlayerOutsideIt()
        {
            GameRun.Boot("Mall");
            GameRun.Until(() => LevelManager.instance.started, 30);
            var street = Object.FindObjectOfType<MallLevelRandomizer>();
            Assert.Equal(1f, street.progress);
            Assert.Equal(new[] { -10f, 0f, 10f }, street.basementCells.Select(c => c.transform.position.x));
            Assert.Single(street.basementCells, c => ((MallCell)c).isMallCell);
            Assert.Equal(20f, street.GetComponentsInChildren<MallCell>().Last().transform.position.x);
            foreach (HouseBuilder lot in street.GetComponentsInChildren<HouseBuilder>())
            {
                RoomCell[] house = lot.GetComponentsInChildren<RoomCell>().Where(c => !(c is MallCell)).ToArray();
                Assert.InRange(house.Length, 3, 4);     // the base and two or three floors, each on the one below
                Assert.All(house, (c, i) => Assert.Equal(new Vector3(lot.transform.position.x, 2 + 3 * i, 0), c.transform.position));
                Assert.Equal(new Vector3(lot.transform.position.x + 2, -1.5f, 0), lot.GetComponentInChildren<TroopSpawner>().transform.position);
                Assert.Null(lot.transform.Find("Slot"));
            }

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

            PlayerActionManager player = PlayerActionManager.GetPlayers().Single();
            GameRun.Until(() => bomb.state == AtomicBomb.BombState.Recovering, 150);
            Assert.False(player.damageable.isDead);
            GameRun.Frames(1);
            Assert.False(zone.active);

            player.transform.position = new Vector3(17, 0, 0);  // the exit, outside the shelter
            GameRun.Until(() => player.damageable.isDead, 150);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
