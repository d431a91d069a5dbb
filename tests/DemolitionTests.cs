using System.Linq;
using Rewired;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The Bank mission's vault building, entered from the map: 3 floors of 5 cells (8 x 4 units) built at random
    /// (rooms, walls, floors, shafts with an elevator), a detonator, a bomb at 30 s a bomb and a vault on the ground floor,
    /// the bomb HUD, an exit with the pending-bombs message. The player walks, jumps, uses and shoots by input.</summary>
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

        /// <summary>The player walks along the ground floor with the stick to within reach of the x given, jumping (held,
        /// as high as he goes) over what stops him, and comes to rest there.</summary>
        static void WalkTo(PlayerActionManager player, float x, float reach = 0.4f)
        {
            float lastY = float.NaN;
            for (int frame = 0; frame < 900; frame++)
            {
                float before = player.transform.position.x;
                if (Mathf.Abs(x - before) <= reach)
                {   // within reach he stops, and comes down where a jump left him in the air
                    ReInput.SetAxis(0, 0, 0f);
                    if (Mathf.Abs(player.transform.position.y - lastY) < 0.0001f) break;
                    lastY = player.transform.position.y;
                    GameRun.Frames(1);
                    continue;
                }
                lastY = float.NaN;
                ReInput.SetAxis(0, 0, Mathf.Sign(x - before));
                GameRun.Frames(1);
                if (Mathf.Abs(player.transform.position.x - before) > 0.001f) continue;
                ReInput.SetAxis(0, 0, -Mathf.Sign(x - before));   // a step back, then a run-up
                GameRun.Frames(8);
                ReInput.SetAxis(0, 0, Mathf.Sign(x - before));
                ReInput.SetButton(0, (int)ActionKey.Jump, true);
                for (int air = 0; air < 40 && Mathf.Abs(x - player.transform.position.x) > reach; air++) GameRun.Frames(1);
                ReInput.SetButton(0, (int)ActionKey.Jump, false);
            }
            ReInput.SetAxis(0, 0, 0f);
            GameRun.Frames(10);
            Assert.InRange(player.transform.position.x, x - reach - 0.6f, x + reach + 0.6f);
        }

        /// <summary>The player walks up to the left of what stands on the ground floor, faces it and shoots until it is
        /// down.</summary>
        internal static void ShootDown(PlayerActionManager player, Damageable target)
        {
            WalkTo(player, target.transform.position.x - 2.5f);
            ReInput.SetAxis(0, 0, 1f);
            GameRun.Frames(1);
            ReInput.SetAxis(0, 0, 0f);
            for (int shot = 0; shot < 30 && target.health > 0; shot++)
            {
                GameRun.Press(0, ActionKey.Shot);
                GameRun.Frames(10);
            }
        }

        internal static void Arm(PlayerActionManager player, BombDetonator detonator, BombDevice bomb)
        {
            WalkTo(player, detonator.transform.position.x);   // picked where the player's picker meets it
            GameRun.Press(0, ActionKey.Use);
            WalkTo(player, bomb.transform.position.x, 1.5f);
            GameRun.Press(0, ActionKey.Use);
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
            WalkTo(player, 6.5f);
            WalkTo(player, GameObject.Find("Exit").transform.position.x);
            Assert.Equal("There are 0/1 bombs to arm before leaving", Object.FindObjectOfType<HelpWidgetUI>().messageLabel.text);

            WalkTo(player, bombs[0].transform.position.x, 1.5f);
            Transform prompts = bombs[0].transform;
            Assert.True(prompts.Find("NoDetonator").gameObject.activeSelf);
            Assert.False(prompts.Find("Arm").gameObject.activeSelf);
            GameRun.Press(0, ActionKey.Use);   // nothing to arm it with
            Assert.False(bombs[0].armed);

            WalkTo(player, detonators[0].transform.position.x, 1.5f);
            GameRun.Press(0, ActionKey.Use);
            Assert.Same(player.transform, detonators[0].transform.parent);   // carried
            WalkTo(player, bombs[0].transform.position.x, 1.5f);
            Assert.True(prompts.Find("Arm").gameObject.activeSelf);
            GameRun.Press(0, ActionKey.Use);
            Assert.True(bombs[0].armed);

            GameRun.Frames(50);
            Assert.True(bombs[0].timeLeft < bombs[0].detonationSeconds);
            Assert.Same(bombs[0], Rules().nextDeviceToExplode);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void ABombThatIsShotLosesTheLevel()
        {
            PlayerActionManager player = Boot();
            BombDevice bomb = Bombs()[0];
            LevelManager level = LevelManager.instance;
            ShootDown(player, bomb.GetComponent<Damageable>());
            Assert.Equal(BombDevice.BombState.Exploded, bomb.state);
            Assert.Equal(LevelManager.CompletionType.MISSION_LOST, level.result);
        }
    }
}
