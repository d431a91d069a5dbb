using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The BlackGate test level: three rooms stacked bottom to top (Bottom, Floor, Top) with shafts between
    /// them, the freight elevator with its lever and player detector, and waves that grow room by room (1, then 2).
    /// The car is sent up as its lever does (GoToNextFloor): the lever's own check counts every player the test run
    /// has left behind.</summary>
    public class BlackGateTests
    {
        static Troop[] Alive() =>
            Object.FindObjectsOfType<Troop>().Where(t => t.gameObject.activeInHierarchy && !t.damageable.isDead).ToArray();

        [Fact]
        public void TheFreightElevatorStartsAtTheBottomAndStoppingAtARoomSendsItsWaves()
        {
            GameRun.Boot("BlackGate");
            GameRun.Until(() => LevelManager.instance.started, 300);
            RoomRandomBuilder builder = GameObject.Find("Run").GetComponent<RoomRandomBuilder>();
            Room[] rooms = builder.createdRooms;
            Assert.Equal(new[] { "Top", "Floor", "Bottom" }, rooms.Select(r => r.name.Replace("(Clone)", "")));
            ElevatorIndustrial car = Object.FindObjectOfType<ElevatorIndustrial>();
            Assert.Equal(new[] { -13f, -5f, 0f }, car.stops.Select(s => s.position.y));   // bottom's and floor's shafts, the top
            Assert.Equal(-13f, car.transform.position.y);
            var player = Object.Instantiate(Resources.Load<GameObject>("TroopArena/Player"));
            player.transform.position = car.transform.position + Vector3.up;

            GameRun.Until(() => Alive().Length == 1, 300);   // the bottom room's one wave
            car.GoToNextFloor(true);
            GameRun.Until(() => { player.transform.position = car.transform.position + Vector3.up; return car.currentFloor == 1 && !car.isMoving; }, 300);
            Assert.True(rooms[1].activated);

            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
