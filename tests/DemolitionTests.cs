using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The Bank mission's vault building, entered from the map: 3 floors of 5 cells (8 x 4 units) built at random
    /// (rooms, walls, floors, shafts with an elevator), a detonator, a bomb at 30 s a bomb and a vault on the ground floor,
    /// the bomb HUD, an exit with the pending-bombs message. Using a detonator or a bomb is the call the player's
    /// interaction makes.</summary>
    public class DemolitionTests
    {
        static BuildingLevelRules Rules() { return (BuildingLevelRules)LevelManager.instance.levelRules; }

        static BombDevice[] Bombs() { return Rules().gameplayDecorator.devicesParent.GetComponentsInChildren<BombDevice>(); }

        static BombDetonator[] Detonators() { return Rules().gameplayDecorator.detonatorsParent.GetComponentsInChildren<BombDetonator>(); }

        static string Label(string name) { return GameObject.Find(name).GetComponent<UILabel>().text; }

        /// <summary>Enters the Bank mission from the map and closes its instructions.</summary>
        internal static PlayerActionManager Boot()
        {
            MissionTests.EnterFromTheMap(Mission.MissionType.Bank, 33);
            GameRun.Frames(30);
            GameRun.Press(Rewired.ReInput.SystemPlayerId, ActionKey.MenuBack);
            Assert.True(LevelManager.instance.started);
            return Assert.Single(FlowTests.Players());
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
            Assert.Equal(3, creator.map.Length);
            Assert.All(creator.map[2], d => Assert.False(d.Contains(Directions.Up)));
            Assert.Equal(15, creator.nodes.Length);
            Assert.NotEmpty(Object.FindObjectsOfType<BuildingCellGenericFloor>());
            Assert.Contains(Object.FindObjectsOfType<BuildingCell>(), c => c.type == BuildingCell.CellType.Wall);
            Assert.Equal(creator.elevators.Length, Object.FindObjectsOfType<Elevator>().Length);

            BombDevice[] bombs = Bombs();
            BombDetonator[] detonators = Detonators();
            Assert.Single(bombs);
            Assert.Single(detonators);
            Assert.Single(Rules().vaults);
            // The layout is random each run (seeded from the clock); the ground floor's three inner rooms take them.
            var spots = bombs.Select(b => b.transform.position).Concat(detonators.Select(d => d.transform.position)).Concat(Rules().vaults.Select(v => v.transform.position)).ToArray();
            Assert.Equal(new[] { 4f, 12f, 20f }, spots.Select(p => p.x).OrderBy(x => x));
            Assert.All(spots, p => Assert.Equal(0, Mathf.FloorToInt(p.y / 4)));
            // 1 bomb x 30 s, x 1.2 for one player
            Assert.Equal(36f, bombs[0].detonationSeconds);

            Arm(player, detonators[0], bombs[0]);
            Assert.Equal(BombDevice.BombState.Armed, bombs[0].state);
            Assert.Same(bombs[0], Rules().nextDeviceToExplode);
            Assert.Equal("1", Label("Armed"));
            Assert.Equal("/1", Label("Total"));
            Assert.NotEqual("", Label("Time"));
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
            player.transform.position += Vector3.right * 5;
            GameRun.Frames(2);
            player.transform.position = GameObject.Find("Exit").transform.position;
            GameRun.Frames(2);
            Assert.Equal("There are 0/1 bombs to arm before leaving", Object.FindObjectOfType<HelpWidgetUI>().messageLabel.text);

            player.transform.position = bombs[0].transform.position;
            GameRun.Frames(2);
            Transform prompts = bombs[0].transform;
            Assert.True(prompts.Find("NoDetonator").gameObject.activeSelf);
            Assert.False(prompts.Find("Arm").gameObject.activeSelf);
            Assert.True(bombs[0].UseByPlayer(player));   // nothing to arm it with
            Assert.False(bombs[0].armed);

            Assert.True(detonators[0].UseByPlayer(player));
            Assert.False(detonators[0].UseByPlayer(player));   // one detonator at a time
            player.transform.position += Vector3.right * 10;
            GameRun.Frames(2);
            player.transform.position = bombs[0].transform.position;
            GameRun.Frames(2);
            Assert.True(prompts.Find("Arm").gameObject.activeSelf);
            Assert.True(bombs[0].UseByPlayer(player));
            Assert.True(bombs[0].armed);
            Assert.False(bombs[0].UseByPlayer(player));

            GameRun.Frames(50);
            Assert.True(bombs[0].timeLeft < bombs[0].detonationSeconds);
            Assert.Same(bombs[0], Rules().nextDeviceToExplode);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void ABombThatIsShotLosesTheLevel()
        {
            Boot();
            BombDevice bomb = Bombs()[0];
            LevelManager level = LevelManager.instance;
            bomb.GetComponent<Damageable>().ForceDeath();
            GameRun.Frames(2);
            Assert.Equal(BombDevice.BombState.Exploded, bomb.state);
            Assert.Equal(LevelManager.CompletionType.MISSION_LOST, level.result);
        }
    }
}
