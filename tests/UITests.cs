/*
 * Xunit tests that drive the game's menus the way a player would, by clicking named buttons,
 * setting Rewired axes and pressing action keys through GameRun, then read UIStack, labels, saved
 * preferences and the pause flag. Move gives one stick push and release on Rewired axes 10 and 11.
 * OpenFromPause builds on it: it pauses, steps down a given number of rows and submits. Each test
 * boots a level or a session first, and screens open and close through UIStack, so which object is
 * currentUI is how most tests tell what is on top. Between actions the tests wait fixed frame
 * counts so menu animations and delays finish.
 */
using System.Linq;
using Rewired;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class UITests
    {
        [Fact]
        public void PauseButtonPushesThePauseMenuAndBackPopsIt()
        {
            GameRun.Boot("Level_Tank");
            GameObject hud = UIStack.instance.currentUI;
            // Instantiated prefabs carry the "(Clone)" suffix, which is stripped before comparing
            // to the prefab name.
            Assert.Equal("HUD", hud.name.Replace("(Clone)", ""));

            // The pause click is only sent after the level has started, waiting at most 100
            // frames.
            GameRun.Until(() => LevelManager.instance.started, 100); // once the map's instructions (the last session's perks) closed
            GameRun.Click("Pause");
            GameRun.Frames(30);
            Assert.True(PauseInGame.isPaused);
            Assert.NotNull(UIStack.instance.currentUI.GetComponent<UIMultiPlayerMenuController>());

            // MenuBack from the system player pops the pause menu and leaves the very same HUD
            // object on top.
            GameRun.Press(ReInput.SystemPlayerId, ActionKey.MenuBack);
            Assert.Same(hud, UIStack.instance.currentUI);
            Assert.False(PauseInGame.isPaused);
            Assert.Empty(EngineLoop.exceptions);
        }
    
        /// <summary>A player (by Rewired id) pushes the menu stick and lets it go.</summary>
        internal static void Move(float x, float y, int player = 0)
        {
            // Axes 10 and 11 are the menu stick's horizontal and vertical axes for the given
            // Rewired player.
            ReInput.SetAxis(player, 10, x);
            ReInput.SetAxis(player, 11, y);
            GameRun.Frames(2);
            // The stick is released after two frames so each call is one fresh push rather than a
            // held direction.
            ReInput.SetAxis(player, 10, 0);
            ReInput.SetAxis(player, 11, 0);
            // The 20 frames let the menu settle before the next push.
            GameRun.Frames(20);
        }

        /// <summary>Pauses the city and opens the row'th menu of the first player's pane by its stick and submit.</summary>
        internal static void OpenFromPause(int row)
        {
            GameRun.Click("Pause");
            GameRun.Frames(30);
            // Row 0 submits the first entry without moving; each further row is one push down.
            for (int i = 0; i < row; i++) Move(0, -1);
            GameRun.Press(0, ActionKey.MenuSubmit);
            GameRun.Frames(20);
        }

        [Fact]
        public void DisplaySettingsOpenedInThePlayersPaneTakeEachStepOnceAndAreSaved()
        {
            GameRun.Boot();
            FlowTests.StartSession("Single");
            OpenFromPause(0);
            UIControllerNavigable nav = Object.FindObjectOfType<SettingsController>().GetComponent<UIControllerNavigable>();
            Assert.Equal("Resolution", nav.selected.name);

            // One step right on the Resolution row changes the screen width to 1280 at once.
            Move(1, 0);
            Assert.Equal(1280, Screen.width);
            // Two pushes down move the selection from Resolution to FullScreen.
            Move(0, -1);
            Move(0, -1);
            Assert.Equal("FullScreen", nav.selected.name);
            GameRun.Press(0, ActionKey.MenuSubmit);
            Assert.False(Screen.fullScreen);

            // Backing out of the menu writes the settings; the keys are read back under the exact
            // names the settings use.
            GameRun.Press(0, ActionKey.MenuBack);
            Assert.Equal(1280, CustomPlayerPrefs.GetInt("SCREEN_H", 0));
            Assert.False(CustomPlayerPrefs.GetBool("FULLSSCREEN", true));
            Assert.Empty(EngineLoop.exceptions);
        }
    
        /// <summary>
        /// Records each callback in order, so the log shows both what was answered and that closing
        /// came after it.
        /// </summary>
        class Answer : PromptUIInterface
        {
            public string log = "";
            public void OnUserInteraction(PromptUI prompt, bool accepted) { log += accepted ? "accept " : "cancel "; }
            public void OnPromptClosed(PromptUI prompt) { log += "closed"; }
        }

        [Fact]
        public void APromptReportsItsAnswerAndHandsBackTheScreenBelow()
        {
            GameRun.Boot("Level_Tank");
            // A real settings screen is pushed first so the test can see how the prompt treats the
            // screen beneath it.
            GameObject screen = UIStack.instance.PushUI(Resources.Load<GameObject>("UI/DisplaySettings"));
            GameObject promptPrefab = new GameObject("Prompt");
            promptPrefab.AddComponent<PromptUI>();
            GameObject prompt = UIStack.instance.PromptUI(promptPrefab.GetComponent<PromptUI>());
            // Opening the prompt stops interaction on the screen below it.
            Assert.True(screen.GetComponent<UIControllerNavigable>().stopInteraction);

            var answer = new Answer();
            prompt.GetComponent<PromptUI>().PromptWithDelegate(answer);
            prompt.GetComponent<PromptUI>().OnAccept();
            Assert.Equal("accept closed", answer.log);
            Assert.Same(screen, UIStack.instance.currentUI);
            // After the prompt closes, the settings screen is on top again and takes input again.
            Assert.False(screen.GetComponent<UIControllerNavigable>().stopInteraction);
        }

        [Fact]
        public void TheHudsHelpWidgetTellsOfEachWave()
        {
            RulesTests.StartDefendLevel();
            GameObject panel = GameObject.Find("HUD(Clone)").transform.Find("Help/Panel").gameObject;
            // Up to 600 frames for the first wave's help panel to appear.
            GameRun.Until(() => panel.activeSelf, 600);
            Assert.Equal("Wave 1/2 incoming", panel.GetComponentInChildren<UILabel>().text);
            // The second wave's, before its enemies kill the player, who stands still (a life is spent and the map loads).
            GameRun.Until(() => panel.GetComponentInChildren<UILabel>().text == "Wave 2/2 incoming", 300);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheHudCountsTheEnemiesLeftInTheLevel()
        {
            // The troop manager's pooled copies are not counted, nor is a new troop left out.
            GameRun.Boot("RulesBoss");
            GameRun.Click("Single");
            // Counting only troops active in the hierarchy leaves out inactive pooled copies,
            // matching what the label is expected to show.
            GameRun.Until(() => Object.FindObjectsOfType<Troop>().Count(t => t.gameObject.activeInHierarchy) == 2, 200);
            // Extra frames let the HUD label catch up with the new troops.
            GameRun.Frames(100);
            Assert.Equal("2", GameObject.Find("EnemiesLeft").transform.Find("Count").GetComponent<UILabel>().text);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheCitysCameraTakesTheCrtPresetChosenInThePauseMenuAndThePauseEffects()
        {
            GameRun.Boot();
            FlowTests.StartSession("Single");
            // Row 1 opens the second entry of the pause pane, the CRT settings.
            OpenFromPause(1);
            Camera cam = Camera.main;
            // The image effect proxy is on while the game is paused.
            Assert.True(cam.GetComponent<RenderImageEfectProxy>().enabled);

            Move(0, -1);
            // Down to the preset row, then one step right selects preset id 1 with a phosphor gain
            // of 1.5.
            Move(1, 0); // the Arcade preset
            Assert.Equal(1.5f, cam.GetComponent<CRTImageEffect>().phosphorGain);
            // Backing out saves both the preset id and its gain.
            GameRun.Press(0, ActionKey.MenuBack);
            Assert.Equal(1, CustomPlayerPrefs.GetInt("CRT_PRESET_ID", -1));
            Assert.Equal(1.5f, CustomPlayerPrefs.GetFloat("CRT_PHOSPHOR_GAIN", 0f));

            GameRun.Press(ReInput.SystemPlayerId, ActionKey.MenuBack);
            Assert.False(PauseInGame.isPaused);
            // Leaving the pause turns the proxy off again.
            Assert.False(cam.GetComponent<RenderImageEfectProxy>().enabled);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void ThePauseMenuSplitsIntoAPanePerPlayerAndAnOpenMenuHoldsTheOthers()
        {
            GameRun.Boot();
            FlowTests.StartSession("Cooperative");
            GameRun.Click("Pause");
            GameRun.Frames(30);
            // A cooperative session gives two panes, one per player.
            UIMenuContainer[] panes = UIStack.instance.currentUI.GetComponentsInChildren<UIMenuContainer>();
            Assert.Equal(2, panes.Length);
            UIControllerNavigable[] menus = panes.Select(p => p.GetComponentInChildren<UIMultiPlayerMenuLoader>().GetComponent<UIControllerNavigable>()).ToArray();
            // Pane menus carry player ids 1 and 2.
            Assert.Equal(new[] { 1, 2 }, menus.Select(m => m.playerId));
            Assert.Equal("Display", menus[1].selected.name);

            // Rewired player 1 is the second player, whose pane has id 2.
            GameRun.Press(1, ActionKey.MenuSubmit); // player 2's pad
            Assert.NotNull(panes[1].GetComponentInChildren<SettingsController>());
            Assert.Equal(2, panes[1].GetComponentInChildren<SettingsController>().GetComponent<UIControllerNavigable>().playerId);
            UILabel hint = panes[0].transform.Find("PlayerMenu(Clone)/Close").GetComponent<UILabel>();
            // While one player's menu is open, the other pane shows a wait hint and the pause
            // controller stops taking input.
            Assert.Equal("WAIT_FOR_PLAYER_TO_CLOSE", hint.text);
            Assert.False(UIStack.instance.currentUI.GetComponent<UIMultiPlayerMenuController>().interactionEnabled);

            GameRun.Frames(15); // the new menu's click delay
            GameRun.Press(1, ActionKey.MenuBack);
            // Back closes only the settings, restoring the pane's own menu, while the game stays
            // paused.
            Assert.Null(panes[1].GetComponentInChildren<SettingsController>());
            Assert.NotNull(panes[1].GetComponentInChildren<UIMultiPlayerMenuLoader>());
            Assert.Equal("EXIT", hint.text);
            Assert.True(PauseInGame.isPaused);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void APlayersHudPanelFollowsItsHealthToTheKnockOut()
        {
            RulesTests.StartDefendLevel();
            Transform hud = GameObject.Find("HUD(Clone)").transform;
            PlayerUI panel = hud.Find("P1").GetComponent<PlayerUI>();
            Assert.False(hud.Find("P2").gameObject.activeSelf); // no second player joined
            // The panel starts at full health, 10 of 10, and level 0.
            Assert.Equal(("P1", "10/10", "0"), (panel.playerIDLabel.text, panel.healthLabel.text, panel.levelLabel.text));

            Damageable body = FlowTests.Players()[0].damageable;
            body.ReceiveRawDamage(4, TeamID.Independent, Vector3.zero, null);
            Assert.Equal("6/10", panel.healthLabel.text);
            // 6 of 10 health puts the slider at 0.6, compared to three decimals.
            Assert.Equal(0.6f, panel.healthSlider.value, 3);
            // 10 more damage than the 6 left knocks the player out, so the label switches to the
            // KO text and the slider to 0.
            body.ReceiveRawDamage(10, TeamID.Independent, Vector3.zero, null);
            Assert.Equal("KO_UI", panel.healthLabel.text);
            Assert.Equal(0f, panel.healthSlider.value);
        }

        [Fact]
        public void TheCitysHudPanelShowsTheVehiclesHealth()
        {
            GameRun.Boot();
            FlowTests.StartSession("Single");
            GameRun.Frames(5);
            Transform hud = UIStack.instance.currentUI.transform;
            Assert.False(hud.Find("P2").gameObject.activeSelf);
            FlowTests.Players()[0].damageable.ReceiveRawDamage(5, TeamID.Independent, Vector3.zero, null);
            // 5 damage against 20 shows 15/20.
            Assert.Equal("15/20", hud.Find("P1").GetComponent<PlayerUI>().healthLabel.text); // the vehicle scope's live health
        }

        [Fact]
        public void AMissionsLevelOpensOnItsIntroWhichThenGivesWay()
        {
            Mission mission = MissionTests.StartOnTheMap().mission;
            GameRun.Press(0, ActionKey.Use);
            // Use, then submit, starts the mission before its level is loaded.
            GameRun.Press(0, ActionKey.MenuSubmit);
            MissionTests.PassLoader("Mission_DefendSupplies");
            GameObject intro = GameObject.Find("MissionIntro");
            Assert.Equal("MISSION_DEFENDSUPPLIES", intro.transform.Find("Title").GetComponent<UILabel>().text);
            Assert.Same(mission, MissionManager.instance.currentMission);
            // The intro hides itself within 200 frames.
            GameRun.Until(() => !intro.activeSelf, 200);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheControlsRowsScrollToKeepTheSelectedOneInView()
        {
            GameRun.Boot();
            FlowTests.StartSession("Single");
            GameRun.Click("Pause");
            GameRun.Frames(30);
            GameRun.Click("Controls");
            GameRun.Frames(20);
            Transform menu = Object.FindObjectOfType<InputsControllerForPlayer>().transform;
            UIControllerNavigable nav = menu.GetComponent<UIControllerNavigable>();
            UIPanel view = menu.Find("View").GetComponent<UIPanel>();
            float start = view.clipOffset.x;
            // Each step gives one horizontal push, waits 40 frames for the scroll, then checks
            // that points 90 either side of the selected row's centre are both visible.
            void Step(float x)
            {
                ReInput.SetAxis(0, 10, x);
                GameRun.Frames(2);
                ReInput.SetAxis(0, 10, 0f);
                GameRun.Frames(40);
                Vector3 row = nav.selected.transform.position;
                Assert.True(view.IsVisible(row - new Vector3(90f, 0f)) && view.IsVisible(row + new Vector3(90f, 0f)), "the whole row in view at " + row);
            }
            for (int i = 0; i < 4; i++) Step(1f); // rows 200 apart, a view 600 wide
            // Four steps right select sibling index 4, the fifth row.
            Assert.Equal(4, nav.selected.transform.GetSiblingIndex());
            Assert.Equal(start + 470f, view.clipOffset.x, 2); // the fifth row brought in whole from the right
            for (int i = 0; i < 4; i++) Step(-1f);
            Assert.Equal(0, nav.selected.transform.GetSiblingIndex());
            Assert.Equal(start - 90f, view.clipOffset.x, 2); // and the first back from the left, a row's width in
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
