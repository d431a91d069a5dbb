using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Node = CityStructureCreator.NodeInfo;

namespace Game.Tests
{
    /// <summary>The city overworld: map, gameplay placement, tiles and spawn, building damage, areas, mist and minimap.</summary>
    public class CityTests
    {
        static CityDecorator Decorator() { return Object.FindObjectOfType<CityDecorator>(); }

        /// <summary>Starts a session from the menu. Every boot's fresh save restarts the session count, so the city's
        /// statics, which outlive a boot as they outlive a scene, are set back to "no session" as a new process has them.</summary>
        static PlayerActionManager StartCity()
        {
            foreach (System.Type type in new[] { typeof(CityStructureCreator), typeof(CityDecorator) })
                type.GetField("sessionID", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, -1);
            GameRun.Boot();
            FlowTests.StartSession("Single");
            GameRun.Frames(2);
            return FlowTests.Players()[0];
        }

        static TopDownCell CellAt(int x, int y) { return Object.FindObjectsOfType<TopDownCell>().First(c => c.x == x && c.y == y); }

        [Fact]
        public void ASessionFromTheMenuBuildsTheCityAndSpawnsTheVehicleAtItsStart()
        {
            PlayerActionManager vehicle = StartCity();
            CityDecorator decorator = Decorator();
            CityStructureCreator creator = decorator.structureCreator;
            int areas = creator.numberOfAreas;

            Assert.Equal(1f, decorator.progress);
            Assert.Equal(creator.map.Count(n => n.type != TopDownCell.CellType.None), Object.FindObjectsOfType<TopDownCell>().Length);
            Assert.Equal(TopDownCell.CellType.Road, creator.startingNode.type);
            Assert.Equal(decorator.PositionForCell(creator.startingNode.x, creator.startingNode.y), vehicle.transform.position);
            Assert.Equal(areas - 1, creator.startingNode.areaID);
            Assert.Equal(areas - 1, GameSessionManager.instance.currentCityArea);
            Assert.Equal(new Vector3(creator.width * 4, creator.height * 4, 0), decorator.levelBounds.size);

            // The final boss holds the centre area's first building; each area gets the mission manager's four missions,
            // one reward and one store, and one cannon more per area towards the centre, as far as its buildings last.
            Node boss = creator.interactiveBuildings[0][0];
            Assert.Equal((TopDownCell.CellType.Mission, Mission.MissionType.FinalBoss), (boss.type, boss.missionType));
            Assert.IsType<TopDownMissionCell>(CellAt(boss.x, boss.y));
            for (int a = 0; a < areas; a++)
            {
                var points = creator.interactiveBuildings[a];
                int left = points.Count - (a == 0 ? 1 : 0);
                System.Func<int, int> take = wanted => { int taken = Mathf.Min(wanted, left); left -= taken; return taken; };
                Assert.Equal(take(4), points.Count(n => n.type == TopDownCell.CellType.Mission && n.missionType != Mission.MissionType.FinalBoss));
                Assert.Equal(take(1), points.Count(n => n.type == TopDownCell.CellType.RewardBuilding));
                Assert.Equal(take(1), points.Count(n => n.type == TopDownCell.CellType.Store));
                Assert.Equal(take(areas - 1 - a), points.Count(n => n.type == TopDownCell.CellType.OrbitalCannon));
            }
            // A road tile is chosen by its road neighbours: a straight run gets the linear piece.
            Node linear = creator.map.First(n => n.type == TopDownCell.CellType.Road && n.x > 0 && n.x < creator.width - 1
                && decorator.NodeTypeAt(n.x - 1, n.y) == TopDownCell.CellType.Road && decorator.NodeTypeAt(n.x + 1, n.y) == TopDownCell.CellType.Road
                && decorator.NodeTypeAt(n.x, n.y - 1) != TopDownCell.CellType.Road && decorator.NodeTypeAt(n.x, n.y + 1) != TopDownCell.CellType.Road);
            Assert.Equal(TopDownCell.ConnectionType.Linear, CellAt(linear.x, linear.y).connection);

            // The mist covers the city, the minimap is centred on the vehicle, the area banner names the area and the
            // road graph joins the spawn to the other roads.
            Transform mist = GameObject.Find("Mist").transform;
            Assert.Equal(new Vector3(creator.width, creator.height, 1), mist.localScale);
            Assert.Equal(decorator.levelBounds.center, mist.position - Vector3.forward * mist.position.z);
            UITexture map = CityMinimapUI.instance.levelTextureUI;
            Assert.Same(creator.GetTextureMap(), map.mainTexture);
            Assert.Equal(new Vector2((creator.startingNode.x * 4f) / (creator.width * 4f), (creator.startingNode.y * 4f) / (creator.height * 4f)), map.uvRect.center);
            Assert.Equal(Localization.Get(GameSessionManager.CurrentCityAreaNameKey()), Object.FindObjectOfType<AreaNotifierUI>().GetComponentsInChildren<UILabel>()[0].text);
            Assert.True(TopDownGraph.instance.GetPath(vehicle.transform.position, decorator.PositionForCell(linear.x, linear.y)).Count > 1);

            // Each mission tile holds the entrance of the mission made for its cell and area.
            foreach (TopDownMissionCell cell in Object.FindObjectsOfType<TopDownMissionCell>())
            {
                Mission mission = cell.GetComponentInChildren<MissionEntrance>().mission;
                Assert.Equal((cell.transform.position, creator.map[cell.x + cell.y * creator.width].areaID), (mission.transform.position, mission.areaId));
            }
            // Each gate of the area's wall holds the entrance of its building's mission.
            Node[] gates = creator.map.Where(n => n.type == TopDownCell.CellType.BlackGateRoad && n.areaID == areas - 1).ToArray();
            Assert.Equal(gates.Select(n => decorator.PositionForCell(n.x, n.y)),
                MissionManager.instance.GetCurrentMissions().Where(m => m.missionType == Mission.MissionType.BlackGateBuilding).Select(m => m.transform.position));
            Assert.Equal(4 + gates.Length, MissionManager.instance.GetCurrentMissions().Count);

            // The camera may show the city and no more: driven to its corner, it stops at the city's edge.
            Camera camera = Camera.main;
            Assert.Equal((Vector2)decorator.levelBounds.min + Vector2.one * 0.25f, (Vector2)AdaptativeOrthographicCamera.instance.bottomLeftCorner);
            vehicle.transform.position = decorator.PositionForCell(0, 0);
            GameRun.Frames(200);
            Assert.Equal(new Vector2(0.25f + camera.orthographicSize * camera.aspect, 0.25f + camera.orthographicSize), (Vector2)camera.transform.position);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void ReturningInTheSameSessionRebuildsTheSameCityWithItsDamagedBuildings()
        {
            StartCity();
            CityStructureCreator creator = Decorator().structureCreator;
            Node[] map = creator.map;
            var tiles = Object.FindObjectsOfType<TopDownCell>().ToDictionary(c => (c.x, c.y), c => c.name);
            Damageable[] buildings = Object.FindObjectsOfType<TopDownCellUpdater>().Select(u => u.GetComponent<Damageable>()).Take(2).ToArray();
            TopDownCell hit = buildings[0].GetComponent<TopDownCell>(), razed = buildings[1].GetComponent<TopDownCell>();
            buildings[0].ReceiveRawDamage(4, TeamID.Player1, Vector3.zero, null);
            buildings[1].ReceiveRawDamage(10, TeamID.Player1, Vector3.zero, null);

            SceneManager.LoadScene("Level_Tank");
            GameRun.Until(() => LevelManager.instanceAvailable && LevelManager.instance.started);

            Assert.Same(map, Decorator().structureCreator.map);
            Assert.Equal(tiles, Object.FindObjectsOfType<TopDownCell>().ToDictionary(c => (c.x, c.y), c => c.name));
            Damageable hitAgain = CellAt(hit.x, hit.y).GetComponent<Damageable>(), razedAgain = CellAt(razed.x, razed.y).GetComponent<Damageable>();
            Assert.Equal(6, hitAgain.health);
            Assert.Equal(0.4f, hitAgain.GetComponent<Animator>().GetFloat(TopDownCellUpdater.hashed_F_healthProportion), 3);
            Assert.True(razedAgain.isDead);
            Assert.Equal(1.1f, razedAgain.GetComponent<Animator>().GetFloat(TopDownCellUpdater.hashed_F_healthProportion), 3);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void DrivingThroughAGateChangesTheAreaOnceFarEnoughOrOnLeavingTheGate()
        {
            PlayerActionManager vehicle = StartCity();
            CityDecorator decorator = Decorator();
            CityStructureCreator creator = decorator.structureCreator;
            GameSessionManager session = GameSessionManager.instance;
            (Node gate, Node road) = creator.map.Where(n => n.type == TopDownCell.CellType.BlackGateRoad)
                .SelectMany(g => new[] { (1, 0), (-1, 0), (0, 1), (0, -1) }.Select(d => (g, r: creator.map[Mathf.Clamp(g.x + d.Item1, 0, creator.width - 1) + Mathf.Clamp(g.y + d.Item2, 0, creator.height - 1) * creator.width])))
                .First(p => p.r.type == TopDownCell.CellType.Road && p.r.areaID != p.g.areaID);
            Vector3 from = decorator.PositionForCell(road.x, road.y), direction = (decorator.PositionForCell(gate.x, gate.y) - from) / 4;
            int banners = Object.FindObjectsOfType<AreaNotifierUI>().Length;

            vehicle.transform.position = from;
            GameRun.Frames(2);
            Assert.Equal(road.areaID, session.currentCityArea);
            vehicle.transform.position = from + direction * 2.2f;   // on the gate's cell, closer than the 3 units between updates
            GameRun.Frames(2);
            Assert.Equal(road.areaID, session.currentCityArea);
            vehicle.transform.position = from + direction * 3.2f;
            GameRun.Frames(2);
            Assert.Equal(gate.areaID, session.currentCityArea);
            Assert.Equal(banners + 2, Object.FindObjectsOfType<AreaNotifierUI>().Length);
            GameRun.Frames(60);
            Color inner = Color.red, outer = Color.black;
            Assert.Equal(Color.Lerp(inner, outer, gate.areaID / 3f), Object.FindObjectOfType<BeautifyEffect.Beautify>().vignettingColor);

            vehicle.transform.position = from + direction * 0.5f;   // out of the gate's trigger, still closer than 3 units
            GameRun.Frames(2);
            Assert.Equal(road.areaID, session.currentCityArea);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void AShelledBuildingLosesHealthAndKeepsItsDamageAfterAMission()
        {
            string report = GameRun.RunHost("1250", "--mode", "Single", "--seed", "33", "--inputs", "Missions/building-damage-inputs.txt");
            Assert.Contains("DefendSupplies(Clone)_2, 3=SUCCESS", report);
            Assert.Contains("Others: Building(Clone) x689 (hurt: health 6)", report);
            Assert.EndsWith("scene Level_Tank", report.Trim());
        }
    }
}
