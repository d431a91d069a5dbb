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
            GameRun.Until(() => LevelManager.instance.started, 100);
            return GameObject.Find("Dungeon").GetComponent<RoomRandomBuilder>();
        }

        static Troop[] Alive(Vector3 near) =>
            Object.FindObjectsOfType<Troop>().Where(t => t.gameObject.activeInHierarchy && !t.damageable.isDead && (t.transform.position - near).magnitude < 6f).ToArray();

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

            var player = Object.Instantiate(Resources.Load<GameObject>("TroopArena/Player"));
            foreach (Room hall in path.Skip(1).Take(2))
            {
                player.transform.position = hall.transform.position;
                GameRun.Until(() => Alive(hall.transform.position).Length == 2, 200);
                foreach (Troop troop in Alive(hall.transform.position)) troop.damageable.ForceDeath();
                GameRun.Until(() => hall.clearedFromEnemies, 200);
            }
            Assert.False(LevelManager.instance.isEnded);

            player.transform.position = path[0].transform.position;
            GameRun.Frames(5);
            Troop boss = Alive(path[0].transform.position).Single();
            boss.damageable.ForceDeath();
            GameRun.Frames(2);
            Assert.True(path[0].clearedFromEnemies);
            Assert.Equal(LevelManager.State.ENDED, LevelManager.instance.state);
            Assert.Equal(LevelManager.CompletionType.SUCCESS, LevelManager.instance.result);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
