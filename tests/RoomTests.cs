using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class RoomTests
    {
        static RoomRandomBuilder Dungeon()
        {
            GameRun.Boot("RoomDungeon");
            GameRun.Frames(3);
            GameRun.Click("Single");    // while the dungeon is built: the player takes the start room's spawn point
            GameRun.Until(() => LevelManager.instance.started, 100);
            return GameObject.Find("Dungeon").GetComponent<RoomRandomBuilder>();
        }

        static Troop[] Alive(Vector3 near) =>
            Object.FindObjectsOfType<Troop>().Where(t => t.gameObject.activeInHierarchy && !t.damageable.isDead && (t.transform.position - near).magnitude < 6f).ToArray();

        /// <summary>The player walks right (move axis) until he is in the room.</summary>
        internal static void WalkInto(PlayerActionManager player, Room room)
        {
            Rewired.ReInput.SetAxis(0, 0, 1);
            GameRun.Until(() => player.transform.position.x > room.transform.position.x - 4f, 300);
            Rewired.ReInput.SetAxis(0, 0, 0);
        }

        /// <summary>The player taps Shot until the condition holds.</summary>
        static void ShootUntil(System.Func<bool> condition)
        {
            for (int i = 0; i < 40 && !condition(); i++) GameRun.Press(0, ActionKey.Shot);
            Assert.True(condition());
        }

        [Fact]
        public void TheDungeonIsBuiltFromTheFinalRoomAndClearingItsRoomsWinsTheLevel()
        {
            RoomRandomBuilder builder = Dungeon();
            Room[] path = builder.mainPathRooms;
            Assert.Equal(new[] { "Final", "Hall", "Hall", "Start" }, path.Select(r => r.name.Replace("(Clone)", "")));
            Assert.Equal(new[] { 1, 2, 3, 4 }, path.Select(r => r.branchDeepness));
            Assert.Same(path[3], builder.initialRoom);
            Assert.Equal(3, builder.createdTransitRooms.Length);
            Room den = builder.createdRooms.Single(r => r.name.StartsWith("Den"));
            Assert.Same(path[3], den.neighbours[0].other);
            Assert.Equal(path[3].transform.position + new Vector3(0f, 6f, 0f), den.transform.position);

            // The single player, spawned in the start room, walks right into each hall, whose two zombies come at him and fall
            // to his shots; the final room's boss then does, and the cleared rooms win the level.
            PlayerActionManager player = PlayerActionManager.GetPlayers().Single();
            Assert.InRange((path[3].transform.position + new Vector3(0f, -2f, 0f) - player.transform.position).magnitude, 0f, 0.01f);
            foreach (Room hall in path.Skip(1).Take(2).Reverse())
            {
                WalkInto(player, hall);
                GameRun.Until(() => Alive(hall.transform.position).Length == 2, 200);
                ShootUntil(() => hall.clearedFromEnemies);
            }
            Assert.False(LevelManager.instance.isEnded);

            WalkInto(player, path[0]);
            GameRun.Until(() => Alive(path[0].transform.position).Length == 1, 50);
            ShootUntil(() => LevelManager.instance.isEnded);
            Assert.True(path[0].clearedFromEnemies);
            Assert.Equal(LevelManager.State.ENDED, LevelManager.instance.state);
            Assert.Equal(LevelManager.CompletionType.SUCCESS, LevelManager.instance.result);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
