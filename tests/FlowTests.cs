/*
 * Checks the path from boot to a running level. The main menu's mode buttons start a game session,
 * the loading screen waits for submit, and the level spawns one or two players whose IDs, inputs
 * and weapons are then compared. StartSession and Players are shared helpers that also serve other
 * test classes. Each test boots through GameRun with a fresh save folder, so SaveFile is absent at
 * the start. The save test reboots with Host.Start.Boot directly, which keeps that folder.
 */
using System.IO;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>Boot, game session, mode and player spawn.</summary>
    public class FlowTests
    {
        /// <summary>Clicks a mode button of the main menu and presses submit on the loading screen until the level spawns its players.</summary>
        internal static void StartSession(string modeButton)
        {
            GameRun.Click(modeButton);
            // The loader must reach WAITING_INPUT within the default 600 frames. Submit is then
            // held down through the whole next wait and released only once players exist and the
            // level state is STARTED.
            GameRun.Until(() => UISceneLoader.current.state == UISceneLoader.State.WAITING_INPUT);
            ReInput.SetButton(0, (int)ActionKey.MenuSubmit, true);
            // The map starts once the players joined and its instructions (the last session's perks, none here) closed.
            GameRun.Until(() => Players().Length > 0 && LevelManager.instance.state == LevelManager.State.STARTED);
            ReInput.SetButton(0, (int)ActionKey.MenuSubmit, false);
        }

        /// <summary>The live players by ID (a destroyed one may linger in the static list until its OnDestroy ran).</summary>
        internal static PlayerActionManager[] Players() { return PlayerActionManager.GetPlayers().Where(p => p != null).OrderBy(p => p.playerID).ToArray(); }

        /// <summary>
        /// The path of slot 0's save file, under SavesDir in the persistent data path.
        /// </summary>
        static string SaveFile { get { return Path.Combine(Application.persistentDataPath, "SavesDir", "SaveData_0"); } }

        [Fact]
        public void BootBringsUpTheManagersAndRunsFrames()
        {
            GameRun.Boot();
            GameRun.Frames(20);

            Assert.True(GameSessionManager.instanceAvailable);
            Assert.True(TroopManager.instanceAvailable);
            Assert.True(MissionManager.instanceAvailable);
            Assert.True(UserInputManager.instanceAvailable);
            Assert.True(ReInput.isReady);
            // A booted game with no mode chosen has an Uninitialized session, but its sessionData
            // already exists.
            Assert.Equal(GameSessionManager.SessionState.Uninitialized, GameSessionManager.instance.state);
            Assert.NotNull(GameSessionManager.instance.sessionData);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheSingleButtonStartsASessionAndSpawnsTheVehicleAtASpawnPoint()
        {
            GameRun.Boot();
            StartSession("Single");
            GameRun.Frames(10);

            Assert.Equal("Level_Tank", SceneManager.GetActiveScene().name);
            Assert.Equal(GameSessionManager.SessionState.Started, GameSessionManager.instance.state);
            Assert.True(GameSetupManager.instance.IsPlayingSingleGame());
            // Assert.Single returns the only player, so the vehicle type and ID checks below apply
            // to it.
            PlayerActionManager player = Assert.Single(Players());
            Assert.IsType<TankActionManager>(player);
            Assert.Equal(1, player.playerID);
            Assert.Equal(1, player.userInput.playerID);
            Assert.NotNull(player.basicWeaponTriggerer);
            Assert.Same(player, player.inventory.player);
            Assert.True(PerksManager.instanceAvailable && CharacterDataManager.instanceAvailable && StatisticsManager.instance != null);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void ACooperativeSessionKeepsBothVehicleSeatsAndSplitsTheWeapons()
        {
            GameRun.Boot();
            StartSession("Cooperative");
            GameRun.Frames(5);

            // Cast throws if either player is not a TankActionManager. The two seats must share
            // one GameObject, with player 1 on the support weapon and player 2 on the basic one.
            TankActionManager[] seats = Players().Cast<TankActionManager>().ToArray();
            Assert.Equal(new[] { 1, 2 }, seats.Select(s => s.playerID));
            Assert.Same(seats[0].gameObject, seats[1].gameObject);
            Assert.False(GameSetupManager.instance.IsPlayingSingleGame());
            Assert.True(seats[0].canShootSupportWeapon && !seats[0].canShootBasicWeapon);
            Assert.True(seats[1].canShootBasicWeapon && !seats[1].canShootSupportWeapon);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheCooperativeChoiceSpawnsTwoCharactersWithTheirInputsAndStartingWeapons()
        {
            GameRun.Boot("FlowArena");
            GameRun.Frames(2);
            // This arena offers the Cooperative choice itself, so the click comes after two frames
            // and is followed by 30 more, bypassing StartSession's loading screen.
            GameRun.Click("Cooperative");
            GameRun.Frames(30);

            PlayerActionManager[] players = Players();
            Assert.Equal(new[] { 1, 2 }, players.Select(p => p.playerID));
            // The two characters must spawn at different x positions.
            Assert.NotEqual(players[0].transform.position.x, players[1].transform.position.x);
            foreach (PlayerActionManager player in players)
            {
                Assert.Equal(PlayerActionManager.PlayerScope.Character, player.scope);
                Assert.Equal(player.playerID, player.userInput.playerID);
                Assert.Equal(player.playerID, player.moveController.playerID);
                Assert.NotNull(player.basicWeaponTriggerer);
                Assert.True(player.moveController.isLanded);
            }
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void AnEndedSessionIsSavedAndTheNextBootReadsItBack()
        {
            GameRun.Boot();
            StartSession("Single");
            GameRun.Frames(100);
            GameSessionManager session = GameSessionManager.instance;
            Assert.True(session.currentInGameTime < session.currentSessionTime - 0.05f);
            Object.FindObjectOfType<ResetPreviousGameData>().EndCurrentSession();
            float firstTime = session.totalSessionTime;
            Assert.True(firstTime > 2f);
            // The total is formatted with the invariant culture so it matches the decimal point
            // the JSON text uses, whatever the host culture is.
            Assert.Contains("\"mTotalSessionTime\":" + firstTime.ToString(System.Globalization.CultureInfo.InvariantCulture), File.ReadAllText(SaveFile));

            // Host.Start.Boot is called directly rather than GameRun.Boot, so the first run's save
            // folder is kept and the new boot reads its total back.
            Host.Start.Boot();
            GameRun.Frames(1);
            session = GameSessionManager.instance;
            Assert.Equal(firstTime, session.sessionData.totalSessionTime);
            int sessionID = session.sessionID;
            StartSession("Single");
            // Starting again must give the new session an ID one above the ID read after the
            // reboot.
            Assert.Equal(sessionID + 1, session.sessionID);
            GameRun.Frames(50);
            Object.FindObjectOfType<ResetPreviousGameData>().EndCurrentSession();
            // After the second end, the file's total must equal the first run's total plus the
            // current session's, to three places, read through SaveTimes.
            Assert.Equal(firstTime + session.totalSessionTime, JsonUtility.FromJson<SaveTimes>(File.ReadAllText(SaveFile)).mTotalSessionTime, 3);
            Assert.Empty(EngineLoop.exceptions);
        }

        /// <summary>
        /// Only mTotalSessionTime is read from the save JSON; JsonUtility fills the public field of
        /// that name.
        /// </summary>
        class SaveTimes { public float mTotalSessionTime = 0; }

        [Fact]
        public void ASessionStartsOnceAndEndsOnce()
        {
            GameRun.Boot();
            GameSessionManager session = GameSessionManager.instance;
            // Ending before any session has started must write no save file.
            session.EndCurrentSession();
            Assert.False(File.Exists(SaveFile));

            StartSession("Single");
            float start = session.startSessionTime;
            GameRun.Frames(10);
            // A second start while the first session runs must change neither the start time nor
            // the single-game mode.
            session.StartNewSession(GameMode.Cooperative, "Level_Tank");
            Assert.Equal(start, session.startSessionTime);
            Assert.True(GameSetupManager.instance.IsPlayingSingleGame());

            session.EndCurrentSession();
            string saved = File.ReadAllText(SaveFile);
            float total = session.totalSessionTime;
            GameRun.Frames(10);
            // Ending a second time must leave both the total and the saved file's text exactly as
            // they were after the first end.
            session.EndCurrentSession();
            Assert.Equal(total, session.totalSessionTime);
            Assert.Equal(saved, File.ReadAllText(SaveFile));
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
