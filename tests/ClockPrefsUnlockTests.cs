/*
 * Xunit tests that boot the game, step it frame by frame through GameRun and check the game clock,
 * pause, the three preference stores, build-version tracking and content unlocking. Several tests
 * hook static events on BuildVersionNumbering or ContentLockerManager. They remove their handler
 * again, so that a later test doesn't count calls from an earlier one. Host.Start.Boot is called
 * mid-test to simulate a restart, after values have been saved.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Preferences, game clock and pause, content unlocking.</summary>
    public class ClockPrefsUnlockTests
    {
        [Fact]
        public void TheClockRunsStopsForAHitAndHoldsWhilePaused()
        {
            GameRun.Boot();
            FlowTests.StartSession("Single");
            GameRun.Frames(5);
            // Ten frames must add exactly 0.2 s of game time, which is 0.02 s per stepped frame,
            // to three decimals.
            float t = InGameTime.time;
            GameRun.Frames(10);
            Assert.Equal(t + 0.2f, InGameTime.time, 3);

            // A stop time of 0.05 s freezes the clock and sets Time.timeScale to 0. Two frames
            // later nothing has advanced, and five frames after the stop the scale is back to 1.
            InGameTime.AddStopTime(0.05f);
            t = InGameTime.time;
            GameRun.Frames(2);
            Assert.Equal(t, InGameTime.time);
            Assert.Equal(0f, Time.timeScale);
            GameRun.Frames(3);
            Assert.Equal(1f, Time.timeScale);
            Assert.True(InGameTime.time > t);

            PlayerActionManager player = FlowTests.Players()[0];
            // Pausing is done through the UI button, as a player would. The two frames let the
            // pause take hold before the clock and position are sampled.
            GameRun.Click("Pause");
            GameRun.Frames(2);
            t = InGameTime.time;
            Vector3 position = player.transform.position;
            GameRun.Frames(20);
            // While paused the clock is held, input is routed to UI controls, and the player's
            // Rigidbody2D is not simulated, so his position can't drift over 20 frames.
            Assert.True(PauseInGame.isPaused);
            Assert.Equal(t, InGameTime.time);
            Assert.True(player.userInput.useUIControls);
            Assert.False(player.GetComponent<Rigidbody2D>().simulated);
            Assert.Equal(position, player.transform.position);

            // Resume must undo all three: time scale 1, gameplay controls and physics back on.
            PauseInGame.Resume();
            GameRun.Frames(2);
            Assert.Equal(1f, InGameTime.timeScale);
            Assert.False(player.userInput.useUIControls);
            Assert.True(player.GetComponent<Rigidbody2D>().simulated);
            Assert.True(InGameTime.time > t);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void NestedIntermissionsHoldTheClockUntilTheLastStops()
        {
            GameRun.Boot();
            // Two intermissions are stacked. The clock stays held as long as either one is still
            // running.
            Intermission first = Intermission.StartIntermission();
            Intermission second = Intermission.StartIntermission();
            GameRun.Frames(3);
            float t = InGameTime.time;
            // Stopping the current intermission ends only the most recent one (second). The
            // earlier one becomes current again and the clock still doesn't move.
            Intermission.StopCurrentIntermission();
            GameRun.Frames(3);
            Assert.Equal(t, InGameTime.time);
            Assert.Same(first, Intermission.currentIntermission);
            // Only after the last remaining intermission stops does time run and does
            // currentIntermission become null.
            first.Stop();
            GameRun.Frames(3);
            Assert.True(InGameTime.time > t);
            Assert.Null(Intermission.currentIntermission);
            Assert.NotSame(first, second);
        }

        [Fact]
        public void EachPrefsKindKeepsItsValuesWhereItShould()
        {
            GameRun.Boot();
            // One key of each type goes through the static setters. After Save, a fresh instance
            // reads them back, which shows the values reached storage and not only memory.
            CustomPlayerPrefs.SetInt("TEST_INT", 7);
            CustomPlayerPrefs.SetFloat("TEST_FLOAT", 1.5f);
            CustomPlayerPrefs.SetBool("TEST_BOOL", true);
            CustomPlayerPrefs.SetString("TEST_STRING", "x y");
            CustomPlayerPrefs.Save();
            CustomPlayerPrefs reread = new CustomPlayerPrefs();
            Assert.Equal(7, reread.Get("TEST_INT", 0));
            Assert.Equal(1.5f, reread.Get("TEST_FLOAT", 0f));
            Assert.True(reread.Get("TEST_BOOL", false));
            Assert.Equal("x y", reread.Get("TEST_STRING", ""));
            // A key that was never set returns the default passed in, here 3.
            Assert.Equal(3, CustomPlayerPrefs.GetInt("TEST_MISSING", 3));

            // Local prefs are checked both through a fresh instance and by the localData.pref file
            // under persistentDataPath.
            LocalPlayerPrefs.SetInt("TEST_LOCAL", 4);
            LocalPlayerPrefs.Save();
            Assert.Equal(4, new LocalPlayerPrefs().Get("TEST_LOCAL", 0));
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "localData.pref")));

            // Session prefs survive Save within the run, but a reboot through Host.Start.Boot
            // clears them. The custom value 7 saved earlier is still there after that reboot.
            SessionPlayerPrefs.SetBool("TEST_SESSION", true);
            SessionPlayerPrefs.Save();
            Assert.True(SessionPlayerPrefs.GetBool("TEST_SESSION"));
            Host.Start.Boot();
            GameRun.Frames(1);
            Assert.False(SessionPlayerPrefs.GetBool("TEST_SESSION"));
            Assert.Equal(7, CustomPlayerPrefs.GetInt("TEST_INT"));
        }

        [Fact]
        public void ABuildVersionChangeIsNoticedOnce()
        {
            GameRun.Boot();
            int changes = 0;
            // The counter is attached to a static event, so it is removed again below.
            BuildVersionNumbering.VersionEvent counter = () => changes++;
            BuildVersionNumbering.versionChangeListeners += counter;
            // Storing a version that differs from the running one makes the next boot report a
            // change.
            CustomPlayerPrefs.SetString("BUILD_VERSION", "1.2.3");
            Host.Start.Boot();
            GameRun.Frames(1);
            Assert.Equal(1, changes);
            Assert.True(BuildVersionNumbering.needsUpdate);
            Assert.Equal(1, BuildVersionNumbering.previousVersion);
            // After the change is handled, needsUpdate is set, previousVersion reads 1 and the
            // stored version is rewritten to "0.0.0". That is why the second boot below sees no
            // change and the count stays at 1.
            Assert.Equal("0.0.0", CustomPlayerPrefs.GetString("BUILD_VERSION"));
            Host.Start.Boot();
            GameRun.Frames(1);
            BuildVersionNumbering.versionChangeListeners -= counter;
            Assert.Equal(1, changes);
        }

        [Fact]
        public void ContentLockedByPlayTimeOpensWhenASessionEndsPastIt()
        {
            GameRun.Boot("FlowArena");
            ContentLocker[] unlocked = null;
            ContentLockerManager.ContentUnlockedEvent listener = l => unlocked = l;
            ContentLockerManager.unlockListeners += listener;
            // try/finally removes the static listener even when an assert fails, so it can't leak
            // into other tests.
            try
            {
                // In the FlowUnlock level, 20 frames of play are not enough to open the play-time
                // lock. Ending the session still fires the event, with an empty array:
                // Assert.Empty would throw on null.
                GameSessionManager.instance.StartNewSession(GameMode.Single, "FlowUnlock");
                GameRun.Frames(20);
                GameObject locked = GameObject.Find("LockedByPlayTime");
                Assert.False(ContentLockerManager.instance.IsUnlocked(locked));
                GameSessionManager.instance.EndCurrentSession();
                Assert.False(ContentLockerManager.instance.IsUnlocked(locked));
                Assert.Empty(unlocked);

                // A second session, in FlowArena, runs 60 frames. The object is looked up again in
                // this session before the session ends. The event then names exactly its
                // ContentLocker.
                GameSessionManager.instance.StartNewSession(GameMode.Single, "FlowArena");
                GameRun.Frames(60);
                locked = GameObject.Find("LockedByPlayTime");
                GameSessionManager.instance.EndCurrentSession();
                Assert.True(ContentLockerManager.instance.IsUnlocked(locked));
                Assert.Equal(new[] { locked.GetComponent<ContentLocker>() }, unlocked);
                Assert.Empty(EngineLoop.exceptions);
            }
            finally
            {
                ContentLockerManager.unlockListeners -= listener;
            }
        }
    }
}
