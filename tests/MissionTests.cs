using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Type = Mission.MissionType;

namespace Game.Tests
{
    /// <summary>Missions (J07) and mission choice on the map (J08).</summary>
    public class MissionTests
    {
        static MissionEntrance Entrance(string name) { return GameObject.Find(name).GetComponent<MissionEntrance>(); }

        /// <summary>A single session on the map, the vehicle driven to the map's entrances. They start before the city is
        /// built, so their missions are the outskirts' (area -1): the session's map is left empty, as outside the city.</summary>
        static void StartOnTheMap()
        {
            FlowTests.StartSession("Single");
            GameRun.Frames(5);
            PlayerActionManager vehicle = FlowTests.Players()[0];
            GameSessionManager.instance.AssignMapInfo(new CityStructureCreator.NodeInfo[0], 0, 0, Vector2.one, new Bounds(), 1, Vector2.zero);
            vehicle.transform.position = Vector3.zero;
            GameSessionManager.instance.PlayerEnteredArea(vehicle);
            GameRun.Frames(2);
        }

        /// <summary>Submit on the loading screen until the new level spawned its players.</summary>
        static void PassLoader(string scene)
        {
            GameRun.Until(() => UISceneLoader.current.state == UISceneLoader.State.WAITING_INPUT);
            Assert.Equal(scene, SceneManager.GetActiveScene().name);
            ReInput.SetButton(0, (int)ActionKey.MenuSubmit, true);
            GameRun.Until(() => FlowTests.Players().Length > 0 && UISceneLoader.current.state == UISceneLoader.State.IDLE);
            ReInput.SetButton(0, (int)ActionKey.MenuSubmit, false);
            GameRun.Frames(2);
        }

        /// <summary>A single session on the map, then the mission of the entrance beside the start accepted and its level entered.</summary>
        internal static Mission EnterNearMission()
        {
            GameRun.Boot();
            StartOnTheMap();
            Mission mission = Entrance("EntranceNear").mission;
            GameRun.Press(0, ActionKey.Use);
            GameRun.Press(0, ActionKey.MenuSubmit);
            PassLoader("Mission_Outskirts");
            return mission;
        }

        [Fact]
        public void UsingAnEntranceShowsItsMissionRejectingResumesAndAcceptingStartsIt()
        {
            GameRun.Boot();
            StartOnTheMap();
            MissionEntrance entrance = Entrance("EntranceNear");
            Mission mission = entrance.mission;
            Assert.Equal(Type.Outskirts, mission.missionType);

            GameRun.Press(0, ActionKey.Use);
            UIMissionDescription ui = entrance.missionDescriptionUI;
            Assert.True(ui.gameObject.activeSelf && PauseInGame.isPaused);
            Assert.Same(mission, ui.mission);
            Assert.Equal("MISSION_OUTSKIRTS", ui.nameLabel.text);
            Assert.Equal("MISSION_OUTSKIRTS_DESC", ui.descriptionLabel.text);

            GameRun.Press(0, ActionKey.MenuBack);
            Assert.False(ui.gameObject.activeSelf || PauseInGame.isPaused);
            Assert.Equal("Level_Tank", SceneManager.GetActiveScene().name);

            GameRun.Press(0, ActionKey.Use);
            GameRun.Press(0, ActionKey.MenuSubmit);
            PassLoader("Mission_Outskirts");
            Assert.False(PauseInGame.isPaused);
            Assert.Same(mission, MissionManager.instance.currentMission);
            Assert.False(MissionManager.instance.playingVehicleLevel);
            Assert.IsNotType<TankActionManager>(Assert.Single(FlowTests.Players()));
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void AMissionWonIsRecordedAndTheMapShowsItDoneOnReturn()
        {
            Mission mission = EnterNearMission();
            MissionManager manager = MissionManager.instance;

            LevelManager.instance.OnGameEnded(LevelManager.CompletionType.SUCCESS);
            Assert.Equal(Mission.State.Pending, mission.state);
            LevelManager.instance.OnExitReached();
            Assert.Equal(Mission.State.Success, mission.state);
            Assert.Equal(Mission.State.Success, manager.LastMissionResult());
            Assert.Equal(1, manager.missionsSuccessful);
            Assert.Equal(1, manager.GetDifficultyLevelForMissionType(Type.Outskirts));

            manager.LoadNextLevel();
            PassLoader("Level_Tank");
            Assert.True(manager.playingVehicleLevel);
            Assert.IsType<TankActionManager>(Assert.Single(FlowTests.Players()));
            Assert.Same(mission, Entrance("EntranceNear").mission);
            Assert.Same(Entrance("EntranceFar").mission, Object.FindObjectOfType<PlayerMissionSelector>().selectedMission);

            GameRun.Press(0, ActionKey.Use);
            Assert.Null(Entrance("EntranceNear").missionDescriptionUI);
            Assert.False(PauseInGame.isPaused);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void MissionsAreMadePerAreaOncePerPlaceAndOfTheTypesAsked()
        {
            GameRun.Boot();
            MissionManager manager = MissionManager.instance;
            Vector3 here = new Vector3(1, 1, 0);

            Mission outskirts = manager.GetMissionForCityArea(-1, here, 4, Type.Hospital);
            Assert.Equal(Type.Outskirts, outskirts.missionType);
            Assert.Equal(-1, outskirts.areaId);
            Assert.Same(outskirts, manager.GetMissionForCityArea(-1, here, 4, Type.Outskirts));
            Assert.Null(manager.GetMissionForCityArea(-1, here, 4));

            Mission first = manager.GetMissionForCityArea(0, here, 4);
            Mission second = manager.GetMissionForCityArea(0, new Vector3(5, 1, 0), 4);
            Assert.NotEqual(first.missionType, second.missionType);
            Assert.All(new[] { first, second }, m => Assert.Contains(m.missionType, new[] { Type.DefendSupplies, Type.Hospital }));
            Assert.Equal(new[] { first, second }, manager.GetMissionsAtArea(0));

            Mission gate = manager.GetMissionForCityArea(1, here, 4, Type.BlackGateBuilding);
            Assert.Equal(Type.BlackGateBuilding, gate.missionType);
            Assert.Equal(here, gate.transform.position);
            Assert.Same(manager.transform, gate.transform.parent);
            Assert.Null(manager.GetMissionForCityArea(1, Vector3.one * 9, 4, Type.FinalBoss));
            Assert.Null(manager.GetMissionForCityArea(1, Vector3.one * 9, 4, MissionTypeUtils.CommonMissions, false));
            Assert.Null(manager.GetMissionForCityArea(-2, here, 4));
            Assert.Equal(new[] { Type.DefendSupplies, Type.Hospital }, manager.GetMissionPrefabsToPlace().Select(m => m.missionType));
        }

        [Fact]
        public void ResultsCountOnlyOncePerMissionAndSetTheDifficultyOfEachType()
        {
            GameRun.Boot();
            MissionManager manager = MissionManager.instance;
            int place = 0;
            System.Func<Type, Mission> make = type => manager.GetMissionForCityArea(0, Vector3.right * ++place, 4, type);
            System.Action<Mission, LevelManager.CompletionType, LevelManager.State> play = (mission, completion, state) =>
            {
                manager.StartMission(mission);
                manager.OnMissionCompleted(completion, state);
            };

            Mission defend = make(Type.DefendSupplies);
            play(defend, LevelManager.CompletionType.DEAD, LevelManager.State.ENDED);
            play(defend, LevelManager.CompletionType.MISSION_LOST, LevelManager.State.ENDED);
            Assert.Equal(Mission.State.Pending, defend.state);
            play(defend, LevelManager.CompletionType.SUCCESS, LevelManager.State.EXITED);
            play(defend, LevelManager.CompletionType.MISSION_MISSED, LevelManager.State.EXITED);
            Assert.Equal(Mission.State.Success, defend.state);

            Mission missed = make(Type.Hospital);
            play(missed, LevelManager.CompletionType.MISSION_MISSED, LevelManager.State.EXITED);
            play(missed, LevelManager.CompletionType.SUCCESS, LevelManager.State.EXITED);
            Assert.Equal(Mission.State.Failure, missed.state);
            Assert.Equal(1, manager.missionsSuccessful);

            for (int i = 0; i < 3; i++) play(make(Type.Hospital), LevelManager.CompletionType.SUCCESS, LevelManager.State.EXITED);
            play(make(Type.BlackGateBuilding), LevelManager.CompletionType.SUCCESS, LevelManager.State.EXITED);

            // Five wins: its own wins plus one for every three others; the gate counts only its own; tutorial and boss none.
            Assert.Equal(5, manager.missionsSuccessful);
            Assert.Equal(2, manager.GetDifficultyLevelForMissionType(Type.DefendSupplies));
            Assert.Equal(3, manager.GetDifficultyLevelForMissionType(Type.Hospital));
            Assert.Equal(1, manager.GetDifficultyLevelForMissionType(Type.Outskirts));
            Assert.Equal(1, manager.GetDifficultyLevelForCurrentMission());
            Assert.Equal(0, manager.GetDifficultyLevelForMissionType(Type.FinalBoss));
            Assert.Equal(0, manager.GetDifficultyLevelForMissionType(Type.Tutorial));

            manager.ResetData();
            Assert.Equal(0, manager.missionsSuccessful);
            Assert.Equal(0, manager.GetDifficultyLevelForMissionType(Type.Hospital));
            Assert.Empty(manager.GetMissionsAtArea(0));
        }

        [Fact]
        public void TheMapGuidesToTheSelectedMissionAlongTheRoads()
        {
            GameRun.Boot();
            StartOnTheMap();
            PlayerMissionSelector selector = Object.FindObjectOfType<PlayerMissionSelector>();
            Mission near = Entrance("EntranceNear").mission;
            Mission far = Entrance("EntranceFar").mission;
            Assert.Same(near, selector.selectedMission);
            TargetMissionUI[] rows = Object.FindObjectsOfType<TargetMissionUI>().OrderBy(r => r.mission == far).ToArray();
            Assert.Equal(new[] { near, far }, rows.Select(r => r.mission));
            Assert.Equal("Mission_Outskirts", rows[0].missionSprite.spriteName);

            GameRun.Press(0, ActionKey.Switch);
            Assert.Same(far, selector.selectedMission);
            Assert.True(rows[1].animator.GetBool(TargetDistanceUI.hashed_B_Selected) && !rows[0].animator.GetBool(TargetDistanceUI.hashed_B_Selected));
            GameRun.Frames(60);
            Vector3 player = FlowTests.Players()[0].transform.position;
            MissionPathIndicator indicator = Object.FindObjectOfType<MissionPathIndicator>();
            Assert.Equal(new[] { player, new Vector3(12, 8, 0) }, indicator.path);
            Assert.Equal(2, Object.FindObjectOfType<MissionGuideUI>().lineRenderer.positionCount);
            Assert.Equal("MISSION_OUTSKIRTS_SHORT []", GameObject.Find("Selected").GetComponent<UILabel>().text);
            Assert.Equal(((int)(Vector3.Distance(player, far.transform.position) * 10)) + "m", GameObject.Find("Distance").GetComponent<UILabel>().text);

            // The city's roads: the bottom row and the right column of a 3x3 map of 6-unit cells.
            var map = new CityStructureCreator.NodeInfo[9];
            foreach (int i in new[] { 0, 1, 2, 5, 8 }) map[i] = new CityStructureCreator.NodeInfo { x = i % 3, y = i / 3, type = TopDownCell.CellType.Road };
            GameSessionManager.instance.AssignMapInfo(map, 3, 3, new Vector2(6, 6), new Bounds(new Vector3(6, 6, 0), new Vector3(12, 12, 0)), 1, Vector2.zero);
            GameRun.Frames(60);
            Assert.Equal(new[] { player, Vector3.zero, new Vector3(6, 0, 0), new Vector3(12, 0, 0), new Vector3(12, 6, 0), new Vector3(12, 8, 0) }, indicator.path);
            GameRun.Until(() => indicator.transform.position == new Vector3(12, 0, 0));
            GameRun.Until(() => indicator.transform.position == new Vector3(12, 8, 0));

            // A district that gets its first hive shows a row with its zip code and time left.
            InfestedDistrict district = new InfestedDistrict { zipCode = 10001 };
            district.secondsLeft = 125;
            GameObject hiveObject = new GameObject("Hive");
            hiveObject.SetActive(false);
            EnemyHive hive = hiveObject.AddComponent<EnemyHive>();
            hive.zipCode = 10001;
            district.OnHiveSpawned(hive);
            GameRun.Frames(60);
            InfestedDistrictUI row = Assert.Single(Object.FindObjectsOfType<InfestedDistrictUI>());
            Assert.Same(district, row.district);
            Assert.Equal("10001", row.zipCodeLabel.text);
            Assert.Equal("02:05", row.timeLabel.text);

            Camera camera = Camera.main;
            Object.FindObjectOfType<FocusCameraOnMission>().Focus();
            System.Func<Vector3, bool> at = p => (Vector2)camera.transform.position == (Vector2)p;
            GameRun.Until(() => at(Entrance("EntranceNear").transform.position) || at(Entrance("EntranceFar").transform.position));
            GameRun.Frames(1);
            Assert.False(GameObject.Find("Focus").GetComponent<FocusCamera>().enabled);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
