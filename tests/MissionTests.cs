/*
 * Drives the game through its host to test how missions are placed in the city's areas, chosen and
 * guided to on the map, entered, played and paid. The internal helpers are shared with other test
 * classes: they boot a session with a seed and mode, replay a shipped input file up to an absolute
 * frame, steer the vehicle along the guide's path and pass the loading screen. Play and the
 * Host.Start.Run calls here take a target frame and subtract Time.frameCount, so within one boot
 * they are called with rising frames. The winning runs end in PaidAndBackOnTheMap or LeftAndPaid,
 * which check the results screen, play on to the map scene and check that the mission and its
 * reward were recorded.
 */
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Type = Mission.MissionType;

namespace Game.Tests
{
    /// <summary>Missions and mission choice on the map.</summary>
    public class MissionTests
    {
        /// <summary>The entrance that the city's tile for the mission holds.</summary>
        static MissionEntrance Entrance(Mission mission) { return MissionEntrance.EntranceForMission(mission); }

        /// <summary>A single session on the city's map (seed 33): each mission tile holds its mission's entrance. The vehicle
        /// is driven by the map's input file onto the entrance of its area's selected mission, the first of the area's two.</summary>
        internal static MissionEntrance StartOnTheMap()
        {
            GameRun.Boot(seed: 33);
            Host.Menu.ChooseMode(GameMode.Single);
            // Runs up to absolute frame 240 of the map's input file, however many frames the boot
            // and the menu already used.
            Host.Start.Run(240 - Time.frameCount, GameRun.Inputs("Missions/map-inputs.txt"));
            // The file must have left the vehicle inside the entrance collider's bounds of the
            // selected mission by that frame; otherwise the next assertion fails.
            MissionEntrance entrance = Entrance(Object.FindObjectOfType<PlayerMissionSelector>().selectedMission);
            Assert.True(entrance.GetComponent<Collider2D>().bounds.Contains(FlowTests.Players()[0].transform.position));
            return entrance;
        }

        /// <summary>Boots a single session on the map with the seed, selects the area's mission of that type (Switch), drives
        /// the vehicle along the map's guide to its entrance, uses it and accepts: the mission's scene is loaded.</summary>
        internal static Mission EnterFromTheMap(Type type, int seed)
        {
            GameRun.Boot(seed: seed);
            FlowTests.StartSession("Single");
            GameRun.Frames(5);
            PlayerMissionSelector selector = Object.FindObjectOfType<PlayerMissionSelector>();
            // Switch steps through the area's offered missions; the loop stops after four presses,
            // so a type the area does not offer ends here and fails on the Equal below instead of
            // looping.
            for (int i = 0; i < 4 && selector.selectedMission.missionType != type; i++) GameRun.Press(0, ActionKey.Switch);
            Mission mission = selector.selectedMission;
            Assert.Equal(type, mission.missionType);
            // Use on the entrance opens the mission's description, MenuSubmit accepts it, and the
            // loader then has to be passed into the mission's scene.
            DriveTo(Entrance(mission));
            GameRun.Press(0, ActionKey.Use);
            GameRun.Press(0, ActionKey.MenuSubmit);
            PassLoader(mission.sceneName);
            return mission;
        }

        /// <summary>Boots the game with the map's seed and picks the single mode, as `--mode Single --seed 33` does.</summary>
        internal static void StartSingle()
        {
            GameRun.Boot(seed: 33);
            Host.Menu.ChooseMode(GameMode.Single);
        }

        /// <summary>Plays an input file of Resources up to the frame, as the host's --inputs does.</summary>
        internal static void Play(string inputs, int frame) { Host.Start.Run(frame - Time.frameCount, GameRun.Inputs(inputs)); }

        /// <summary>A mission won, its exit reached: the results screen shows the player's score, its rank and the reward it
        /// earns; the input file plays on through the rewards to the map, where the reward is the player's.</summary>
        internal static void PaidAndBackOnTheMap(string inputs, int frame, int score, int money)
        {
            // The caller must already have played through the exit after a win: EXITED with
            // SUCCESS, not just ENDED.
            Assert.Equal((LevelManager.State.EXITED, LevelManager.CompletionType.SUCCESS), (LevelManager.instance.state, LevelManager.instance.result));
            // The score comes from the level's rules for the first player; the Hospital run, for
            // one, expects 130 here and a reward of 36.
            Assert.Equal(score, LevelManager.instance.levelRules.ScoreByPlayer(FlowTests.Players()[0]));
            // The results screen is checked before playing on, because the rest of the input file
            // carries the game away from it to the map.
            ResultsShow(money);
            Play(inputs, frame);
            Assert.Equal("Level_Tank", SceneManager.GetActiveScene().name);
            // Compares the player's whole money with the reward, so it holds only when the player
            // had no money before the mission; LeftAndPaid compares a difference instead.
            Assert.Equal(money, FlowTests.Players()[0].money);
            Assert.Equal(Mission.State.Success, MissionManager.instance.lastMission.state);
            Assert.Empty(EngineLoop.exceptions);
        }

        /// <summary>The results screen shows the perfect score's rank and the money of its reward.</summary>
        static void ResultsShow(int money)
        {
            Transform result = Object.FindObjectOfType<UIResultRewardSummary>().transform;
            // The rank label is compared with the fixed key SCORE_NAME_PERFECT, so this holds only
            // for runs whose score earns that rank; the money label is the reward in plain digits.
            Assert.Equal("SCORE_NAME_PERFECT", result.Find("Score").GetComponent<UILabel>().text);
            Assert.Equal(money.ToString(), result.Find("Money").GetComponent<UILabel>().text);
        }

        /// <summary>Steers the vehicle with the stick along the path that the map's guide draws, until it stands on the
        /// entrance.</summary>
        internal static void DriveTo(MissionEntrance entrance)
        {
            // Lets 30 frames pass before the guide's path is read.
            GameRun.Frames(30);
            System.Collections.Generic.List<Vector3> path = Object.FindObjectOfType<MissionPathIndicator>().path;
            Transform vehicle = FlowTests.Players()[0].transform;
            Bounds area = entrance.GetComponent<Collider2D>().bounds;
            // The path's first point is the vehicle's own position (the guide test below asserts
            // it), so steering starts at the second.
            int next = 1;
            // Capped at 3000 frames; if the vehicle never gets there, the assertion after the loop
            // reports it.
            for (int frame = 0; frame < 3000 && !area.Contains(vehicle.position); frame++)
            {
                // Once the path's points are used up, it aims at the centre of the entrance's
                // collider.
                Vector2 to = (next < path.Count ? path[next] : area.center) - vehicle.position;
                // A point within 1 unit counts as reached; continue moves to the next one without
                // running a frame.
                if (next < path.Count && to.magnitude < 1f) { next++; continue; }
                // Each axis is pushed fully one way or left at rest, with a dead band of 0.3
                // units: for an offset of (2.5, 0.2) the stick gives x 1 and y 0.
                ReInput.SetAxis(0, 0, Mathf.Abs(to.x) > 0.3f ? Mathf.Sign(to.x) : 0f);
                ReInput.SetAxis(0, 1, Mathf.Abs(to.y) > 0.3f ? Mathf.Sign(to.y) : 0f);
                GameRun.Frames(1);
            }
            // Both axes are set back to rest so the stick no longer moves the vehicle, then two
            // frames pass before the bounds are checked.
            ReInput.SetAxis(0, 0, 0f);
            ReInput.SetAxis(0, 1, 0f);
            GameRun.Frames(2);
            Assert.True(area.Contains(vehicle.position), "the vehicle reached the entrance");
        }

        [Fact]
        public void FromTheStartThePlayerDrivesOntoAnEntranceAndItsMissionIsDescribed()
        {
            // Runs the host to frame 280 with the map's input file; the returned text is its end
            // report, checked line by line.
            string output = GameRun.RunHost("280", "--mode", "Single", "--seed", "33", "--inputs", "Missions/map-inputs.txt");
            Assert.Contains("Screen MissionDescription(Clone): MISSION_DEFENDSUPPLIES | MISSION_DEFENDSUPPLIES_DESC", output);
            Assert.True(PauseInGame.isPaused);
        }

        /// <summary>Submit on the loading screen until the new level spawned its players.</summary>
        internal static void PassLoader(string scene)
        {
            // Once the loader waits for input, the new scene is already the active one.
            GameRun.Until(() => UISceneLoader.current.state == UISceneLoader.State.WAITING_INPUT);
            Assert.Equal(scene, SceneManager.GetActiveScene().name);
            // MenuSubmit is held down, not pressed once, until the level has spawned its players
            // and the loader is idle again, then released.
            ReInput.SetButton(0, (int)ActionKey.MenuSubmit, true);
            GameRun.Until(() => FlowTests.Players().Length > 0 && UISceneLoader.current.state == UISceneLoader.State.IDLE);
            ReInput.SetButton(0, (int)ActionKey.MenuSubmit, false);
            GameRun.Frames(2);
        }

        [Fact]
        public void UsingAnEntranceShowsItsMissionRejectingResumesAndAcceptingStartsIt()
        {
            MissionEntrance entrance = StartOnTheMap();
            Mission mission = entrance.mission;
            TopDownMissionCell cell = entrance.GetComponentInParent<TopDownMissionCell>();
            // With seed 33 the area's first mission is DefendSupplies; it sits at its map cell's
            // position and belongs to the current city area.
            Assert.Equal(Type.DefendSupplies, mission.missionType);
            Assert.Equal(cell.transform.position, mission.transform.position);
            Assert.Equal(GameSessionManager.instance.currentCityArea, mission.areaId);

            GameRun.Press(0, ActionKey.Use);
            UIMissionDescription ui = entrance.missionDescriptionUI;
            Assert.True(ui.gameObject.activeSelf && PauseInGame.isPaused);
            Assert.Same(mission, ui.mission);
            Assert.Equal("MISSION_DEFENDSUPPLIES", ui.nameLabel.text);
            Assert.Equal("MISSION_DEFENDSUPPLIES_DESC", ui.descriptionLabel.text);

            // MenuBack closes the description, unpauses and leaves the map scene in place.
            GameRun.Press(0, ActionKey.MenuBack);
            Assert.False(ui.gameObject.activeSelf || PauseInGame.isPaused);
            Assert.Equal("Level_Tank", SceneManager.GetActiveScene().name);

            // Using the entrance again and submitting accepts the mission this time.
            GameRun.Press(0, ActionKey.Use);
            GameRun.Press(0, ActionKey.MenuSubmit);
            PassLoader("Mission_DefendSupplies");
            Assert.False(PauseInGame.isPaused);
            Assert.Same(mission, MissionManager.instance.currentMission);
            // Inside a mission the manager no longer marks the vehicle level, and the single
            // player is not the tank.
            Assert.False(MissionManager.instance.playingVehicleLevel);
            Assert.IsNotType<TankActionManager>(Assert.Single(FlowTests.Players()));
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void AMissionWonIsRecordedAndTheMapShowsItDoneOnReturn()
        {
            MissionEntrance entrance = StartOnTheMap();
            Mission mission = entrance.mission;
            Vector3 place = entrance.transform.position;
            GameRun.Press(0, ActionKey.Use);
            GameRun.Press(0, ActionKey.MenuSubmit);
            PassLoader("Mission_DefendSupplies");
            MissionManager manager = MissionManager.instance;

            // Ending the game with SUCCESS leaves the mission Pending; only reaching the exit
            // afterwards records Success, so the two calls must come in this order.
            LevelManager.instance.OnGameEnded(LevelManager.CompletionType.SUCCESS);
            Assert.Equal(Mission.State.Pending, mission.state);
            LevelManager.instance.OnExitReached();
            Assert.Equal(Mission.State.Success, mission.state);
            Assert.Equal(Mission.State.Success, manager.LastMissionResult());
            Assert.Equal(1, manager.missionsSuccessful);
            // One DefendSupplies win gives that type a difficulty of 1.
            Assert.Equal(1, manager.GetDifficultyLevelForMissionType(Type.DefendSupplies));

            // Loading the next level returns to the map, where the won mission's entrance keeps
            // its place and the selector picks a different, pending mission.
            manager.LoadNextLevel();
            PassLoader("Level_Tank");
            Assert.True(manager.playingVehicleLevel);
            PlayerActionManager vehicle = Assert.IsType<TankActionManager>(Assert.Single(FlowTests.Players()));
            entrance = Entrance(mission);
            Assert.Equal(place, entrance.transform.position);
            Mission other = Object.FindObjectOfType<PlayerMissionSelector>().selectedMission;
            Assert.NotSame(mission, other);
            Assert.Equal(Mission.State.Pending, other.state);

            // The vehicle is moved onto the won mission's entrance; two frames later Use opens no
            // description and no pause, as the done mission is not offered again.
            vehicle.transform.position = place;
            GameRun.Frames(2);
            GameRun.Press(0, ActionKey.Use);
            Assert.Null(entrance.missionDescriptionUI);
            Assert.False(PauseInGame.isPaused);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void MissionsAreMadePerAreaOncePerPlaceAndOfTheTypesAsked()
        {
            GameRun.Boot();
            MissionManager manager = MissionManager.instance;
            Vector3 here = new Vector3(1, 1, 0);

            // The outskirts (area -1) take only an Outskirts mission, which the manager does not list: it has no level.
            Assert.Null(manager.GetMissionForCityArea(-1, here, 4, Type.Hospital));

            // Two places in area 0 get missions of different types, each from the four common
            // ones.
            Mission first = manager.GetMissionForCityArea(0, here, 4);
            Mission second = manager.GetMissionForCityArea(0, new Vector3(5, 1, 0), 4);
            Assert.NotEqual(first.missionType, second.missionType);
            Assert.All(new[] { first, second }, m => Assert.Contains(m.missionType, new[] { Type.DefendSupplies, Type.Hospital, Type.Bank, Type.Slaughterhouse }));
            // The area lists its missions in the order they were made.
            Assert.Equal(new[] { first, second }, manager.GetMissionsAtArea(0));

            // An asked type is placed at the given point and parented to the manager.
            Mission gate = manager.GetMissionForCityArea(1, here, 4, Type.BlackGateBuilding);
            Assert.Equal(Type.BlackGateBuilding, gate.missionType);
            Assert.Equal(here, gate.transform.position);
            Assert.Same(manager.transform, gate.transform.parent);
            // Null comes back for area 1 when asked for Sewers, when asked for the common missions
            // with false as the last argument, and for area -2.
            Assert.Null(manager.GetMissionForCityArea(1, Vector3.one * 9, 4, Type.Sewers));
            Assert.Null(manager.GetMissionForCityArea(1, Vector3.one * 9, 4, MissionTypeUtils.CommonMissions, false));
            Assert.Null(manager.GetMissionForCityArea(-2, here, 4));
            Assert.Equal(new[] { Type.DefendSupplies, Type.Hospital, Type.FinalBoss, Type.Bank, Type.Slaughterhouse }, manager.GetMissionPrefabsToPlace().Select(m => m.missionType));
        }

        [Fact]
        public void ResultsCountOnlyOncePerMissionAndSetTheDifficultyOfEachType()
        {
            GameRun.Boot();
            MissionManager manager = MissionManager.instance;
            int place = 0;
            // Each call uses a fresh place along x (1, 2, 3, ...), as the prefix increment runs
            // before the vector is built.
            System.Func<Type, Mission> make = type => manager.GetMissionForCityArea(0, Vector3.right * ++place, 4, type);
            System.Action<Mission, LevelManager.CompletionType, LevelManager.State> play = (mission, completion, state) =>
            {
                // Each play starts the mission on the manager and then reports the completion and
                // level state to it.
                manager.StartMission(mission);
                manager.OnMissionCompleted(completion, state);
            };

            Mission defend = make(Type.DefendSupplies);
            // Deaths and lost missions on ENDED leave the mission Pending.
            play(defend, LevelManager.CompletionType.DEAD, LevelManager.State.ENDED);
            play(defend, LevelManager.CompletionType.MISSION_LOST, LevelManager.State.ENDED);
            Assert.Equal(Mission.State.Pending, defend.state);
            // A win on exit records Success, and the MISSION_MISSED reported after it leaves that
            // result in place.
            play(defend, LevelManager.CompletionType.SUCCESS, LevelManager.State.EXITED);
            play(defend, LevelManager.CompletionType.MISSION_MISSED, LevelManager.State.EXITED);
            Assert.Equal(Mission.State.Success, defend.state);

            Mission missed = make(Type.Hospital);
            // MISSION_MISSED on exit records Failure, and a later win does not replace it, so only
            // the DefendSupplies win counts so far.
            play(missed, LevelManager.CompletionType.MISSION_MISSED, LevelManager.State.EXITED);
            play(missed, LevelManager.CompletionType.SUCCESS, LevelManager.State.EXITED);
            Assert.Equal(Mission.State.Failure, missed.state);
            Assert.Equal(1, manager.missionsSuccessful);

            // Three Hospital wins and one gate win make five wins with DefendSupplies.
            for (int i = 0; i < 3; i++) play(make(Type.Hospital), LevelManager.CompletionType.SUCCESS, LevelManager.State.EXITED);
            play(make(Type.BlackGateBuilding), LevelManager.CompletionType.SUCCESS, LevelManager.State.EXITED);

            // Five wins: its own wins plus one for every three others; the gate counts only its own; tutorial and boss none.
            Assert.Equal(5, manager.missionsSuccessful);
            // DefendSupplies: its 1 win plus one for the 4 others (3 Hospital, 1 gate) gives 2;
            // Hospital: 3 wins plus none for its 2 others gives 3; Outskirts: no wins of its own
            // plus one for 5 others gives 1.
            Assert.Equal(2, manager.GetDifficultyLevelForMissionType(Type.DefendSupplies));
            Assert.Equal(3, manager.GetDifficultyLevelForMissionType(Type.Hospital));
            Assert.Equal(1, manager.GetDifficultyLevelForMissionType(Type.Outskirts));
            // The current mission is the last one started, the gate, which counts only its own
            // single win.
            Assert.Equal(1, manager.GetDifficultyLevelForCurrentMission());
            Assert.Equal(0, manager.GetDifficultyLevelForMissionType(Type.FinalBoss));
            Assert.Equal(0, manager.GetDifficultyLevelForMissionType(Type.Tutorial));

            // Resetting clears the win count, the difficulties and the missions made for the
            // areas.
            manager.ResetData();
            Assert.Equal(0, manager.missionsSuccessful);
            Assert.Equal(0, manager.GetDifficultyLevelForMissionType(Type.Hospital));
            Assert.Empty(manager.GetMissionsAtArea(0));
        }

        [Fact]
        public void TheMapGuidesToTheSelectedMissionAlongTheRoads()
        {
            MissionEntrance nearEntrance = StartOnTheMap();
            PlayerMissionSelector selector = Object.FindObjectOfType<PlayerMissionSelector>();
            Mission near = nearEntrance.mission;
            TargetMissionUI[] rows = Object.FindObjectsOfType<TargetMissionUI>();
            // One row is shown for each offered mission; both sides are sorted by instance ID so
            // the order of the lookup does not matter.
            Assert.Equal(selector.currentMissions.OrderBy(m => m.GetInstanceID()), rows.Select(r => r.mission).OrderBy(m => m.GetInstanceID()));
            TargetMissionUI nearRow = rows.Single(r => r.mission == near);
            Assert.Equal("Mission_DefendSupplies", nearRow.missionSprite.spriteName);

            // Switch moves the selection and its animator flag from the near mission's row to the
            // far one's.
            GameRun.Press(0, ActionKey.Switch);
            Mission far = selector.selectedMission;
            Assert.NotSame(near, far);
            Assert.True(rows.Single(r => r.mission == far).animator.GetBool(TargetDistanceUI.hashed_B_Selected) && !nearRow.animator.GetBool(TargetDistanceUI.hashed_B_Selected));
            GameRun.Frames(60);
            Vector3 player = FlowTests.Players()[0].transform.position;
            MissionPathIndicator indicator = Object.FindObjectOfType<MissionPathIndicator>();
            // From the vehicle along the city's roads to the far mission's tile.
            Vector3 target = Entrance(far).transform.position;
            CityDecorator city = Object.FindObjectOfType<CityDecorator>();
            // The path starts at the vehicle and ends on the far entrance; map nodes are 4 units
            // apart, so each inner point divided by 4 and rounded gives its node, e.g. (12.1, 7.9)
            // gives node (3, 2), which must be a road.
            Assert.True((player - indicator.path[0]).magnitude < 0.01f);
            Assert.Equal(target, indicator.path[indicator.path.Count - 1]);
            Assert.True(indicator.path.Count > 3);
            Assert.All(indicator.path.Skip(1).Take(indicator.path.Count - 2), p =>
                Assert.Equal(TopDownCell.CellType.Road, city.NodeTypeAt(Mathf.RoundToInt(p.x / 4), Mathf.RoundToInt(p.y / 4))));
            Assert.Equal(indicator.path.Count, Object.FindObjectOfType<MissionGuideUI>().lineRenderer.positionCount);
            // The label is the type's short name key with the zip code, e.g.
            // "MISSION_HOSPITAL_SHORT [" + zip + "]".
            Assert.Equal("MISSION_" + far.missionType.ToString().ToUpper() + "_SHORT [" + far.zipCode + "]", GameObject.Find("Selected").GetComponent<UILabel>().text);
            // Map units are shown times ten and truncated: 12.34 units read "123m".
            Assert.Equal(((int)(Vector3.Distance(player, far.transform.position) * 10)) + "m", GameObject.Find("Distance").GetComponent<UILabel>().text);
            // The indicator moves along the path; this waits until it stands on the path's third
            // point.
            GameRun.Until(() => (indicator.transform.position - indicator.path[2]).magnitude < 0.01f);

            // A district that gets its first hive shows a row with its zip code and time left.
            InfestedDistrict district = new InfestedDistrict { zipCode = 10001 };
            district.secondsLeft = 125;
            GameObject hiveObject = new GameObject("Hive");
            // The hive's object is inactive, so only the district's handling of a spawned hive is
            // tested.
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
            // Compares only x and y, leaving the camera's depth out.
            System.Func<Vector3, bool> at = p => (Vector2)camera.transform.position == (Vector2)p;
            GameRun.Until(() => at(nearEntrance.transform.position));
            GameRun.Frames(1);
            // Once the camera rests on the first mission's entrance, the Focus object's camera
            // component is disabled.
            Assert.False(GameObject.Find("Focus").GetComponent<FocusCamera>().enabled);
            Assert.Empty(EngineLoop.exceptions);
        }

        /// <summary>Plays a mission's shipped input file from the start (seed 33) until the mission's level is won.</summary>
        static Host.Inputs PlayFileToTheWin(string file, string scene)
        {
            StartSingle();
            Host.Inputs inputs = GameRun.Inputs("Missions/" + file);
            while (Time.frameCount < 1500 && !(SceneManager.GetActiveScene().name == scene && LevelManager.instance.isEnded)) Host.Start.Run(1, inputs);
            Assert.Equal((LevelManager.State.ENDED, LevelManager.CompletionType.SUCCESS), (LevelManager.instance.state, LevelManager.instance.result));
            return inputs;
        }

        /// <summary>The players leave by the exit, the results screen shows the score's rank and reward (at the frame), the
        /// reward is paid and the game is back on the map.</summary>
        static void LeftAndPaid(Host.Inputs inputs, Type type, int results, int reward, int frames)
        {
            PlayerActionManager player = Assert.Single(FlowTests.Players());
            int money = player.money;
            // The won score must lie between 100 and 200.
            Assert.InRange(LevelManager.instance.levelRules.ScoreByPlayer(player), 100, 200);
            Host.Start.Run(results - Time.frameCount, inputs);
            ResultsShow(reward);
            // The results frame and the final frame are absolute frames of the input file.
            Host.Start.Run(frames - Time.frameCount, inputs);
            Assert.Equal("Level_Tank", SceneManager.GetActiveScene().name);
            Mission mission = MissionManager.instance.lastMission;
            Assert.Equal((type, Mission.State.Success), (mission.missionType, mission.state));
            // The reward is checked as the tank's money minus the money held in the mission.
            Assert.Equal(reward, Assert.IsType<TankActionManager>(Assert.Single(FlowTests.Players())).money - money);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheDefendSuppliesMissionIsWonByShootingItsWavesAndPaysItsScore()
        {
            Host.Inputs inputs = PlayFileToTheWin("defendsupplies-inputs.txt", "Mission_DefendSupplies");
            // Five enemies were sent, and the single target kept a health of 5.
            Assert.Equal(5, WavesManager.instance.enemiesSent);
            Assert.Equal(5, Assert.Single(((LevelRulesDefend)LevelManager.instance.levelRules).damageableTargets).health);
            LeftAndPaid(inputs, Type.DefendSupplies, 990, 50, 1200);
        }

        [Fact]
        public void TheDefendSuppliesMissionIsFailedWhenTheEnemiesReachTheSuppliesAndTheMapComesBack()
        {
            // Once the defend level has started, the stick is pushed right for 60 frames.
            RulesTests.StartDefendLevel();
            // The player runs past the supplies into the exit and waits there: the enemies reach the supplies.
            ReInput.SetAxis(0, 0, 1);
            GameRun.Frames(60);
            ReInput.SetAxis(0, 0, 0);
            LevelManager level = LevelManager.instance;
            // Waits up to 600 frames for the enemies to end the level, then walks back left to the
            // exit.
            GameRun.Until(() => level.isEnded, 600);
            Assert.Equal(LevelManager.CompletionType.MISSION_MISSED, level.result);
            ReInput.SetAxis(0, 0, -1);
            GameRun.Until(() => level.playersExited, 100);
            ReInput.SetAxis(0, 0, 0);
            // Destroyed targets compare equal to null in Unity, so none may be left alive.
            Assert.Empty(((LevelRulesDefend)level.levelRules).damageableTargets.Where(t => t != null));
            Assert.Equal(Mission.State.Failure, MissionManager.instance.lastMission.state);
            // The missed mission is recorded as a Failure and the map is loaded again.
            PassLoader("Level_Tank");
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheBankMissionIsWonByArmingItsBombAndLeavingAndPaysItsScore()
        {
            Host.Inputs inputs = PlayFileToTheWin("bank-inputs.txt", "Mission_Bank");
            Assert.True(((BuildingLevelRules)LevelManager.instance.levelRules).bombsArmed);
            Assert.Equal("1", GameObject.Find("Armed").GetComponent<UILabel>().text);
            LeftAndPaid(inputs, Type.Bank, 1460, 34, 1670);
        }

        [Fact]
        public void TheBankMissionIsLostWhenItsBombGoesOffWithThePlayerInsideAndTheMapComesBack()
        {
            // Reuses the winning file, which stops once the bomb is armed, with the player still
            // inside the level.
            PlayFileToTheWin("bank-inputs.txt", "Mission_Bank");
            BombDevice bomb = Object.FindObjectOfType<BombDevice>();
            // The player steps into the rooms, away from the exit, and waits there.
            ReInput.SetAxis(0, 0, 1f);
            GameRun.Frames(20);
            ReInput.SetAxis(0, 0, 0f);
            // Waits up to 2000 frames for the bomb to go off with the player inside.
            GameRun.Until(() => bomb.state == BombDevice.BombState.Exploded, 2000);
            Assert.Equal(LevelManager.CompletionType.MISSION_LOST, LevelManager.instance.result);
            PassLoader("Level_Tank");
            // A lost mission stays Pending, unlike a missed one, which records Failure.
            Assert.Equal((Type.Bank, Mission.State.Pending), (MissionManager.instance.lastMission.missionType, MissionManager.instance.lastMission.state));
            Assert.Empty(EngineLoop.exceptions);
        }

        /// <summary>The final boss's mission, on the centre's first building, is offered only in the centre (area 0): the
        /// input file drives the vehicle from the outer area along the city's road path through the gates, each of which
        /// changes the area and the missions that the selector offers, then along the guide's path once Switch selected
        /// it; in his room the player's shots kill the boss, which wins; the room is the exit, so the reward is paid.</summary>
        [Fact]
        public void TheFinalBossMissionIsOfferedInTheCentreReachedThroughTheGatesAndWonByShootingTheBoss()
        {
            const string inputs = "Missions/finalboss-map-inputs.txt";
            StartSingle();
            Play(inputs, 40);
            PlayerMissionSelector selector = Object.FindObjectOfType<PlayerMissionSelector>();
            Mission boss = Assert.Single(MissionManager.instance.GetMissionsAtArea(0), m => m.missionType == Type.FinalBoss);
            // Checks the current area and whether the selector offers the boss mission there.
            System.Action<int, bool> area = (id, offered) =>
            {
                Assert.Equal(id, GameSessionManager.instance.currentCityArea);
                Assert.Equal(offered, selector.currentMissions.Contains(boss));
            };
            // The file drives from area 2 through area 1 to area 0, and only there is the boss
            // offered.
            area(2, false);
            Play(inputs, 1700);
            area(1, false);
            Play(inputs, 2660);
            area(0, true);
            Play(inputs, 2700);
            // By frame 2700 Switch has selected the boss, and the guide's path ends on its
            // entrance.
            Assert.Same(boss, selector.selectedMission);
            Assert.Equal(Entrance(boss).transform.position, Object.FindObjectOfType<MissionPathIndicator>().path.Last());

            Play(inputs, 3770);
            Assert.Equal("Mission_FinalBoss", SceneManager.GetActiveScene().name);
            // The boss is killed once, the score is 200 and the reward 50, paid by frame 3840 back
            // on the map.
            Assert.Equal(1, GameSessionManager.instance.bossesKilled);
            PaidAndBackOnTheMap(inputs, 3840, 200, 50);
        }
    }
}
