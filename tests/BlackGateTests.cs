using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The BlackGate test level: three rooms stacked bottom to top (Bottom, Floor, Top) with shafts between
    /// them, the freight elevator with its lever and player detector, and waves that grow room by room (1, then 2), their
    /// troops walking into the rooms' spikes.</summary>
    public class BlackGateTests
    {
        [Fact]
        public void TheCarLocksAtEachStopUntilTheRoomsLastWaveDiesAndThenTheLeverTakesThePlayerUp()
        {
            GameRun.Boot("BlackGate");
            GameRun.Click("Single");
            GameRun.Until(() => LevelManager.instance.started && FlowTests.Players().Length == 1, 300);
            Room[] rooms = GameObject.Find("Run").GetComponent<RoomRandomBuilder>().createdRooms;
            Assert.Equal(new[] { "Top", "Floor", "Bottom" }, rooms.Select(r => r.name.Replace("(Clone)", "")));
            ElevatorIndustrial car = Object.FindObjectOfType<ElevatorIndustrial>();
            Assert.Equal(new[] { -13f, -5f, 0f }, car.stops.Select(s => s.position.y));   // bottom's and floor's shafts, the top
            IncrementalWavesManager waves = Object.FindObjectOfType<IncrementalWavesManager>();
            Transform player = FlowTests.Players()[0].transform;
            Assert.Equal(-12.2f, player.position.y, 3);   // on the car's deck at the bottom

            GameRun.Press(0, ActionKey.Use);
            GameRun.Until(() => car.currentFloor == 1 && !car.isMoving, 300);
            Assert.True(rooms[1].activated);
            Assert.False(car.operative);
            GameRun.Frames(30);
            GameRun.Press(0, ActionKey.Use);   // refused while the room's wave is on
            Assert.Equal((1, false), (car.currentFloor, car.isMoving));

            GameRun.Until(() => car.operative, 300);
            Assert.Equal(1, waves.currentWave);
            GameRun.Press(0, ActionKey.Use);
            GameRun.Until(() => car.currentFloor == 2 && !car.isMoving, 300);
            Assert.False(car.operative);
            GameRun.Until(() => car.operative, 600);
            Assert.Equal(3, waves.currentWave);
            Assert.Equal(0.8f, player.position.y, 3);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
