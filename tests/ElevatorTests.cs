using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ElevatorTests
    {
        static T Placed<T>(string proxy) where T : Component { return GameObject.Find(proxy).GetComponentInChildren<T>(); }

        [Fact]
        public void ASwitchCallsTheCarAndTheDoorsFollowIt()
        {
            GameRun.Boot("Elevators");
            Elevator car = GameObject.Find("Car").GetComponent<Elevator>();
            ElevatorDoor door0 = Placed<ElevatorDoor>("Door0"), door1 = Placed<ElevatorDoor>("Door1");
            ElevatorSwitch up = Placed<ElevatorSwitch>("Switch1");
            Assert.Same(car, up.elevator);
            Assert.Same(car, door1.elevator);
            Assert.Equal(1, door1.floor);

            up.Operate();
            GameRun.Frames(1);
            Assert.True(car.isMoving);
            Assert.False(door0.isOpen);
            Assert.False(up.CanOperate());
            GameRun.Until(() => !car.isMoving, 100);
            Assert.Equal(1, car.currentFloor);
            Assert.Equal(3f, car.transform.position.y, 3);
            Assert.True(door1.isOpen);
            Assert.False(door1.movementCollider.enabled);
            Assert.Empty(EngineLoop.exceptions);
        }
            [Fact]
        public void TheFreightElevatorCyclesFromItsOneSwitchAndALockHoldsIt()
        {
            GameRun.Boot("Elevators");
            var freight = Placed<ElevatorIndustrial>("Freight");
            var lever = GameObject.Find("FreightSwitch").GetComponent<ElevatorSwitch>();
            Assert.Same(freight, lever.elevator);
            Assert.Equal(6f, freight.speed);

            lever.Operate();
            GameRun.Until(() => freight.currentFloor == 1 && lever.CanOperate(), 200);
            Assert.Equal(6f, freight.transform.position.y, 3);
            Assert.True(freight.operative);
            lever.Operate();
            GameRun.Until(() => freight.currentFloor == 0 && !freight.isMoving, 200);

            freight.Lock();
            Assert.False(lever.CanOperate());
            lever.Operate();
            GameRun.Frames(5);
            Assert.False(freight.isMoving);
            freight.Unlock();
            Assert.True(lever.CanOperate());
            Assert.Empty(EngineLoop.exceptions);
        }

        static GameObject Visitor(TeamID team)
        {
            var visitor = new GameObject("Visitor");
            visitor.transform.position = GameObject.Find("Gate").transform.position + Vector3.right;
            visitor.AddComponent<BoxCollider2D>();
            visitor.AddComponent<Damageable>().teamID = team;
            return visitor;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheGateOpensForItsTeamOnlyAndStaysOpenOnceBrokenOrTheLevelEnds(bool levelEnds)
        {
            GameRun.Boot("Elevators");
            Door door = Placed<Door>("Gate");
            GameObject enemy = Visitor(TeamID.BadBoys);
            GameRun.Frames(3);
            Assert.False(door.isOpen);
            GameObject friend = Visitor(TeamID.Player1);
            GameRun.Frames(3);
            Assert.True(door.isOpen);
            Object.Destroy(friend);
            GameRun.Frames(3);
            Assert.False(door.isOpen);
            Collider2D panel = door.movementCollider;
            Assert.True(panel.enabled);

            if (levelEnds) LevelManager.instance.OnGameEnded();
            else door.GetComponent<Damageable>().ForceDeath();
            GameRun.Frames(3);
            Assert.True(door == null && panel == null);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
