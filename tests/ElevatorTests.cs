/*
 * Tests for the Elevators level, driven by stick and button input through ReInput. Spawn boots the
 * level, starts a single-player game and returns player 1. Walk holds the stick until he passes a
 * given x, then lets him settle for 30 frames. Placed finds a component under a named proxy
 * object, so the tests reach the placed elevator, switch, door and gate parts.
 */
using Rewired;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The Elevators level played by the single player, who spawns between the shaft on his right and the gate on
    /// his left.</summary>
    public class ElevatorTests
    {
        static T Placed<T>(string proxy) where T : Component { return GameObject.Find(proxy).GetComponentInChildren<T>(); }

        static PlayerActionManager Spawn()
        {
            GameRun.Boot("Elevators");
            GameRun.Frames(4);
            GameRun.Click("Single");
            GameRun.Frames(5);
            return PlayerActionManager.GetPlayerForID(1);
        }

        /// <summary>The player holds the stick that way until he passes x, then lets go.</summary>
        static void Walk(PlayerActionManager player, float direction, float x)
        {
            ReInput.SetAxis(0, 0, direction);
            // The product is positive only once he is past x in the walking direction. For
            // example, with direction −1 and x −7, at x −7.1 it gives 0.1.
            GameRun.Until(() => (player.transform.position.x - x) * direction > 0f, 300);
            ReInput.SetAxis(0, 0, 0f);
            GameRun.Frames(30);
        }

        [Fact]
        public void UseOnASwitchCallsTheCarAndTheDoorsFollowIt()
        {
            PlayerActionManager player = Spawn();
            Elevator car = GameObject.Find("Car").GetComponent<Elevator>();
            ElevatorDoor door0 = Placed<ElevatorDoor>("Door0"), door1 = Placed<ElevatorDoor>("Door1");
            ElevatorSwitch call = Placed<ElevatorSwitch>("Switch0");
            Assert.Same(car, call.elevator);
            Assert.Same(car, door1.elevator);
            Assert.Equal(1, car.currentFloor);
            Assert.False(door0.isOpen);

            Walk(player, 1f, 0.8f);
            // Use on the switch starts the car from floor 1, and the switch can't be operated
            // while the car moves. Once the car stops at y 0 on floor 0, door 0 is open and its
            // movement collider is off.
            GameRun.Press(0, ActionKey.Use);
            Assert.True(car.isMoving);
            Assert.False(call.CanOperate());
            GameRun.Until(() => !car.isMoving, 100);
            Assert.Equal(0, car.currentFloor);
            Assert.Equal(0f, car.transform.position.y, 3);
            Assert.True(door0.isOpen);
            Assert.False(door0.movementCollider.enabled);

            // The open door lets him into the car.
            Walk(player, 1f, 2.5f);
            Assert.True(player.transform.position.x > 2.5f);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheFreightPlatformRidesHimUpFromItsOneSwitch()
        {
            PlayerActionManager player = Spawn();
            var freight = Placed<ElevatorIndustrial>("Freight");
            var lever = GameObject.Find("FreightSwitch").GetComponent<ElevatorSwitch>();
            Assert.Same(freight, lever.elevator);
            Assert.Equal(6f, freight.speed);

            Walk(player, -1f, -7f);
            GameRun.Press(0, ActionKey.Use);
            // Using the lever carries the platform, at speed 6, up to floor 1 at y 4. The wait
            // lasts until the lever is usable again, and he must ride above y 4.5.
            GameRun.Until(() => freight.currentFloor == 1 && lever.CanOperate(), 200);
            Assert.Equal(4f, freight.transform.position.y, 3);
            Assert.True(player.transform.position.y > 4.5f);  // carried up on it (its lock in play: BlackGateTests)
            Assert.Empty(EngineLoop.exceptions);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheGateOpensForItsTeamOnlyAndStaysOpenOnceBrokenOrTheLevelEnds(bool levelEnds)
        {
            PlayerActionManager player = Spawn();
            Door door = Placed<Door>("Gate");
            // The gate is closed while only the foe is near it. It opens as he comes within reach
            // and closes again once he walks back.
            Assert.False(door.isOpen);  // only the foe by it
            Walk(player, -1f, -1.5f);
            Assert.True(door.isOpen);
            Walk(player, 1f, 0f);
            Assert.False(door.isOpen);
            Collider2D panel = door.movementCollider;
            Assert.True(panel.enabled);

            // The gate is removed either when the level ends or after shots fired while facing it.
            // Both cases must destroy the door and its panel collider within three frames.
            if (levelEnds) LevelManager.instance.OnGameEnded();
            else
            {
                // Facing it, he shoots it down.
                ReInput.SetAxis(0, 0, -1f);
                GameRun.Frames(1);
                ReInput.SetAxis(0, 0, 0f);
                GameRun.Until(() => { GameRun.Press(0, ActionKey.Shot); GameRun.Frames(6); return door == null || door.GetComponent<Damageable>().isDead; }, 400);
            }
            GameRun.Frames(3);
            Assert.True(door == null && panel == null);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
