using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The Demolition test level: a building of 6 floors of 5 cells (8 x 4 units) built at random (rooms,
    /// walls, floors, shafts with an elevator), two detonators, two bombs at 30 s a bomb and a vault, the bomb HUD, an
    /// exit with the pending-bombs message, and the troop arena's stand-in player. Using a detonator or a bomb is the
    /// call the player's interaction makes.</summary>
    public class DemolitionTests
    {
        static BuildingLevelRules Rules() { return (BuildingLevelRules)LevelManager.instance.levelRules; }

        static BombDevice[] Bombs() { return Rules().gameplayDecorator.devicesParent.GetComponentsInChildren<BombDevice>(); }

        static BombDetonator[] Detonators() { return Rules().gameplayDecorator.detonatorsParent.GetComponentsInChildren<BombDetonator>(); }

        static string Label(string name) { return GameObject.Find(name).GetComponent<UILabel>().text; }

        /// <summary>Boots the level; the building is laid out at random from the clock, so a layout too cramped to hold
        /// both bombs and both detonators is booted again, as a player would restart it.</summary>
        static PlayerActionManager Boot()
        {
            for (int attempt = 0; ; attempt++)
            {
                GameRun.Boot("Demolition");
                GameRun.Until(() => LevelManager.instance.started, 300);
                if (attempt == 4 || (Bombs().Length == 2 && Detonators().Length == 2)) break;
            }
            return PlayerActionManager.GetPlayers().Single(p => p != null);
        }

        static void Arm(PlayerActionManager player, BombDetonator detonator, BombDevice bomb)
        {
            Assert.True(detonator.UseByPlayer(player));
            player.transform.position = bomb.transform.position;
            GameRun.Frames(2);
            Assert.True(bomb.UseByPlayer(player));
            GameRun.Frames(2);
        }

        [Fact]
        public void TheBuildingIsBuiltWithItsBombsAndArmingEveryBombWins()
        {
            PlayerActionManager player = Boot();
            BuildingStructureCreator creator = Rules().gameplayDecorator.structureDecorator.structureCreator;
            Assert.Equal(6, creator.map.Length);
            Assert.All(creator.map[5], d => Assert.False(d.Contains(Directions.Up)));
            Assert.Equal(30, creator.nodes.Length);
            Assert.NotEmpty(Object.FindObjectsOfType<BuildingCellGenericFloor>());
            Assert.Contains(Object.FindObjectsOfType<BuildingCell>(), c => c.type == BuildingCell.CellType.Wall);
            Assert.Equal(creator.elevators.Length, Object.FindObjectsOfType<Elevator>().Length);

            BombDevice[] bombs = Bombs();
            BombDetonator[] detonators = Detonators();
            Assert.Equal(2, bombs.Length);
            Assert.Equal(2, detonators.Length);
            // The layout is random each run (seeded from the clock): a vault is placed where a free cell is left.
            Assert.InRange(Rules().vaults.Length, 0, 1);
            var spots = bombs.Select(b => b.transform.position).Concat(detonators.Select(d => d.transform.position)).Concat(Rules().vaults.Select(v => v.transform.position)).ToArray();
            Assert.Equal(spots.Length, spots.Distinct().Count());
            Assert.All(spots, p => Assert.InRange(Mathf.FloorToInt(p.y / 4), 1, 3));
            // 2 bombs x 30 s, x 1.2 for one player (players left by earlier boots of the test run count too)
            float factor = PlayerActionManager.GetPlayers().Length > 1 ? 1f : 1.2f;
            Assert.All(bombs, b => Assert.Equal(60f * factor, b.detonationSeconds));

            Arm(player, detonators[0], bombs[0]);
            Assert.Equal(BombDevice.BombState.Armed, bombs[0].state);
            Assert.Same(bombs[0], Rules().nextDeviceToExplode);
            Assert.Equal("1", Label("Armed"));
            Assert.Equal("/2", Label("Total"));
            Assert.NotEqual("", Label("Time"));
            Assert.Equal("1 bombs left", Object.FindObjectOfType<HelpWidgetUI>().messageLabel.text);
            Assert.False(LevelManager.instance.isEnded);

            Arm(player, detonators[1], bombs[1]);
            Assert.True(Rules().bombsArmed);
            Assert.Equal("M_BMAZE_BOMBSARMED", Label("Warning"));
            Assert.Equal(LevelManager.CompletionType.SUCCESS, LevelManager.instance.result);
            Assert.Empty(EngineLoop.exceptions);
        }
            [Fact]
        public void PromptsFollowTheCarriedDetonatorAndTheBombWithLeastTimeTicks()
        {
            PlayerActionManager player = Boot();
            BombDevice[] bombs = Bombs();
            BombDetonator[] detonators = Detonators();
            player.transform.position = GameObject.Find("Exit").transform.position;
            GameRun.Frames(2);
            Assert.Equal("There are 0/2 bombs to arm before leaving", Object.FindObjectOfType<HelpWidgetUI>().messageLabel.text);

            player.transform.position = bombs[0].transform.position;
            GameRun.Frames(2);
            Transform prompts = bombs[0].transform;
            Assert.True(prompts.Find("NoDetonator").gameObject.activeSelf);
            Assert.False(prompts.Find("Arm").gameObject.activeSelf);
            Assert.True(bombs[0].UseByPlayer(player));   // nothing to arm it with
            Assert.False(bombs[0].armed);

            Assert.True(detonators[0].UseByPlayer(player));
            Assert.False(detonators[1].UseByPlayer(player));   // one detonator at a time
            player.transform.position += Vector3.right * 10;
            GameRun.Frames(2);
            player.transform.position = bombs[0].transform.position;
            GameRun.Frames(2);
            Assert.True(prompts.Find("Arm").gameObject.activeSelf);
            Assert.True(bombs[0].UseByPlayer(player));
            Assert.True(bombs[0].armed);
            Assert.False(bombs[0].UseByPlayer(player));

            GameRun.Frames(50);
            Arm(player, detonators[1], bombs[1]);
            Assert.True(bombs[0].timeLeft < bombs[1].timeLeft);
            Assert.Same(bombs[0], Rules().nextDeviceToExplode);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ABombThatRunsOutOfTimeOrIsShotLosesTheLevel(bool timerRunsOut)
        {
            PlayerActionManager player = Boot();
            BombDevice bomb = Bombs()[0];
            if (timerRunsOut)
            {
                Arm(player, Detonators()[0], bomb);
                GameRun.Until(() => bomb.state == BombDevice.BombState.Exploded, 4000);
                Assert.Equal(0f, bomb.timeLeft);
            }
            else bomb.GetComponent<Damageable>().ForceDeath();
            GameRun.Frames(2);
            Assert.Equal(BombDevice.BombState.Exploded, bomb.state);
            Assert.Equal(LevelManager.CompletionType.MISSION_LOST, LevelManager.instance.result);
        }
    }
}
