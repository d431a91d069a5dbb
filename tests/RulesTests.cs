/*
 * Boots test scenes, drives them with Rewired button presses and frame steps through the GameRun
 * helpers, then asserts on the level manager's state and result, the mission state, score
 * delegates and difficulty stages. StartDefendLevel gives the Defend tests a started
 * DefendSupplies level and its single player. Several tests attach a listener (results, waves,
 * boss, stage) before they wait, so the event is recorded whenever it fires. Most tests end by
 * asserting that EngineLoop recorded no exceptions.
 */
using System.Linq;
using Rewired;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Level lifecycle, mission rules, scoring, results and statistics.</summary>
    public class RulesTests
    {
        [Fact]
        public void TheStartsEndReportShowsTheLevelsResultAndTheScreenOnTop()
        {
            // Only substrings of the report that RunHost returns are checked, so other lines in it
            // cannot fail the test.
            string output = GameRun.RunHost("150", "--scene", "RulesLobby", "--inputs", "Rules/inputs.txt");
            Assert.Contains("Level: EXITED, result SUCCESS", output);
            Assert.Contains("Screen MissionComplete(Clone): FINISH_REWARDS", output);
        }

        [Fact]
        public void AMissionLevelLoadsStartsReachesItsGoalAndExitsIntoTheRewards()
        {
            GameRun.Boot("RulesLobby");
            GameRun.Click("Play");
            GameRun.Frames(10);
            LevelManager level = LevelManager.instance;
            // After Play and ten frames the level is still being created and no player exists yet.
            Assert.Equal(LevelManager.State.CREATING, level.state);
            Assert.Empty(FlowTests.Players());

            // Player 0's submit moves the level to WAITING and brings in exactly one player, with
            // the instructions screen on top.
            GameRun.Press(0, ActionKey.MenuSubmit);
            Assert.Equal(LevelManager.State.WAITING, level.state);
            PlayerActionManager player = Assert.Single(FlowTests.Players());
            Assert.Equal("Instructions(Clone)", UIStack.instance.currentUI.name);

            GameRun.Frames(30);
            // The instructions are closed by the system player, not by player 0.
            GameRun.Press(ReInput.SystemPlayerId, ActionKey.MenuBack);
            // Both ENDED and EXITED are accepted because the level may already have moved on by
            // the time this runs.
            Assert.True(level.state == LevelManager.State.ENDED || level.state == LevelManager.State.EXITED, "the tutorial is won as it starts");
            Assert.Equal(LevelManager.CompletionType.SUCCESS, level.result);
            ZonePlotter zone = Object.FindObjectOfType<ZonePlotter>();
            Assert.Equal(new Vector3(-3, -1, 0), zone.vectorObject.vectorLine.points3[0]);
            // Waits at most 60 frames for the players to leave before the mission state is read.
            GameRun.Until(() => level.playersExited, 60);
            Assert.Equal(Mission.State.Success, MissionManager.instance.lastMission.state);
            Assert.NotNull(UIStack.instance.currentUI.GetComponent<UIMissionCompleteMultiMenu>());
            // Two more frames pass before the money is read.
            GameRun.Frames(2);
            Assert.Equal(20, player.money);

            bool resultsDone = false;
            // The listener is attached before the frames run, so the results event is caught if it
            // fires during them.
            level.levelResultsListener += () => resultsDone = true;
            GameRun.Frames(30);
            Assert.Equal("FINISH_REWARDS", Object.FindObjectOfType<UIMissionCompletePlayerSummary>().rewardInstructionsLabel.text);
            GameRun.Press(0, ActionKey.MenuSubmit);
            Assert.Equal("Ended(Clone)", UIStack.instance.currentUI.name);
            GameRun.Frames(30);
            // The system player's submit on the Ended screen fires the results listener, and the
            // money stays at 20, so the results add no second reward.
            GameRun.Press(ReInput.SystemPlayerId, ActionKey.MenuSubmit);
            Assert.True(resultsDone);
            Assert.Equal(20, player.money);
            Assert.Empty(EngineLoop.exceptions);
        }
    
        /// <summary>Enters the DefendSupplies mission from the map and closes its instructions: the level starts.</summary>
        internal static PlayerActionManager StartDefendLevel()
        {
            MissionTests.EnterFromTheMap(Mission.MissionType.DefendSupplies, 33);
            GameRun.Frames(30);
            GameRun.Press(ReInput.SystemPlayerId, ActionKey.MenuBack);
            // Callers can rely on a running level, because the state is checked here before the
            // player is returned.
            Assert.Equal(LevelManager.State.STARTED, LevelManager.instance.state);
            return Assert.Single(FlowTests.Players());
        }

        [Fact]
        public void DefendIsLostWhenThePlayersDieAndItsExitStaysShut()
        {
            PlayerActionManager player = StartDefendLevel();
            PlayerDetector exit = GameObject.Find("Exit").GetComponent<PlayerDetector>();
            player.damageable.ForceDeath();
            Assert.Equal(LevelManager.CompletionType.DEAD, LevelManager.instance.result); // read before the map loads (a life is spent)
            Assert.False(exit.enabled);
            Assert.Empty(EngineLoop.exceptions);
        }
            [Fact]
        public void DefendIsWonOnceTheLastWaveIsSentAndItsEnemiesAreKilled()
        {
            PlayerActionManager player = StartDefendLevel();
            // The player is deactivated so the waves play out without him.
            player.gameObject.SetActive(false);
            WavesManager waves = WavesManager.instance;
            bool endReported = false;
            // Each report overwrites the flag, so it holds hasEnded from the latest report.
            waves.wavesListeners += w => endReported = w.hasEnded;
            GameRun.Until(() => endReported, 600);
            // All five enemies have been sent, yet the level is not over while any of them is
            // alive.
            Assert.Equal(5, waves.enemiesSent);
            Assert.False(LevelManager.instance.isEnded);
            // The alive list is copied first so that the deaths cannot change the collection being
            // looped over.
            foreach (Troop troop in Army.GetArmy(TeamID.BadBoys).troopsAliveList.ToArray()) troop.damageable.ForceDeath();
            GameRun.Until(() => LevelManager.instance.isEnded, 10);
            Assert.Equal(LevelManager.CompletionType.SUCCESS, LevelManager.instance.result);
            LevelRules rules = LevelManager.instance.levelRules;
            // 113 points for this player is named a perfect score.
            Assert.Equal(113, rules.ScoreByPlayer(player));
            Assert.Equal("SCORE_NAME_PERFECT", rules.LocalizedNameForScore(113));
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void KillingTheBossFlaggedTroopOfTheWaveWinsTheKillTargetLevel()
        {
            GameRun.Boot("RulesBoss");
            GameRun.Click("Single");
            GameRun.Frames(5);
            var rules = (LevelRulesKillTarget)LevelManager.instance.levelRules;
            Troop boss = null;
            // The listener is set before the wait so the boss is captured when the wave creates
            // it.
            rules.bossCreatedListeners += t => boss = t;
            GameRun.Until(() => boss != null, 100);
            Assert.IsType<BloodyBob>(boss);
            // Single also asserts that exactly one troop besides the boss exists; killing it
            // leaves the level running.
            Object.FindObjectsOfType<Troop>().Single(t => t != boss).damageable.ForceDeath();
            GameRun.Frames(2);
            Assert.False(LevelManager.instance.isEnded);
            boss.damageable.ForceDeath();
            GameRun.Frames(2);
            Assert.True(rules.bossKilled);
            Assert.Equal(LevelManager.CompletionType.SUCCESS, LevelManager.instance.result);
            Assert.Empty(EngineLoop.exceptions);
        }

        /// <summary>The kill-target level's player joins after its start (the mode is picked in the level); the dungeon's
        /// (clear the neighbourhood) is there before the rooms are built and the level starts. Each is killed by the troops
        /// he does not shoot: the kill-target wave's where he stands, a hall's once he walks in.</summary>
        [Theory]
        [InlineData("RulesBoss")]
        [InlineData("RoomDungeon")]
        public void TheLevelIsLostWhenEveryPlayerIsDeadWhetherThereAtTheStartOrJoiningAfter(string scene)
        {
            GameRun.Boot(scene);
            GameRun.Frames(3);
            // For RulesBoss the level has already started before anyone joins; RoomDungeon has not
            // started before Single is clicked.
            Assert.Equal(scene == "RulesBoss", LevelManager.instance.started);
            GameRun.Click("Single");
            GameRun.Until(() => LevelManager.instance.started, 100);
            PlayerActionManager player = Assert.Single(FlowTests.Players());
            // Only in the dungeon is the player walked into the third room of the main path, where
            // the hall's troops kill him.
            if (scene == "RoomDungeon") RoomTests.WalkInto(player, GameObject.Find("Dungeon").GetComponent<RoomRandomBuilder>().mainPathRooms[2]);
            GameRun.Until(() => player.damageable.isDead, 600);
            // One frame after the death lets the level register the loss before its state is read.
            GameRun.Frames(1);
            Assert.Equal(LevelManager.State.ENDED, LevelManager.instance.state);
            Assert.Equal(LevelManager.CompletionType.DEAD, LevelManager.instance.result);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void DifficultyWaitsForTheLevelThenRisesOverEachStageAsStagesShortenToTheirMinimum()
        {
            MissionTests.EnterFromTheMap(Mission.MissionType.DefendSupplies, 33);
            LevelDifficultyController difficulty = LevelDifficultyController.instance;
            // The controller stays disabled until the instructions close.
            Assert.False(difficulty.enabled);
            var stages = new System.Collections.Generic.List<float>();
            // The listener is static and records the controller's running time at each stage.
            LevelDifficultyController.stageListeners += (d, stage) => stages.Add(d.totalTime);
            GameRun.Frames(30);
            GameRun.Press(ReInput.SystemPlayerId, ActionKey.MenuBack);
            GameRun.Until(() => difficulty.totalTime >= 0.5f, 100);
            // Half a second in, the difficulty is 0.25 to two decimals.
            Assert.Equal(0.25f, LevelDifficultyController.difficultyLevel, 2);
            GameRun.Until(() => stages.Count == 3, 300);
            Assert.InRange(stages[0], 1f, 1.05f);
            // The first stage comes at about 1 s and each later one 0.75–0.8 s after the one
            // before, so the stages are shorter than the first.
            Assert.InRange(stages[1] - stages[0], 0.75f, 0.8f);
            Assert.InRange(stages[2] - stages[1], 0.75f, 0.8f);
            Assert.Equal(3, LevelDifficultyController.currentStage);
            GameRun.Frames(1);
            // The lower bound is 1.05³ × 0.3 ≈ 0.347, and the value must not exceed 0.37.
            Assert.InRange(LevelDifficultyController.difficultyLevel, 1.05f * 1.05f * 1.05f * 0.3f, 0.37f);
            Assert.Empty(EngineLoop.exceptions);
        }

        /// <summary>The demolition score on the Bank mission's level (its building laid out at random): full health and time
        /// points at the start, a vault's points for the player who brought it down; perfect at the exit only with no vault
        /// standing and the armed bomb rushed (within 25 s + 5 s a bomb).</summary>
        [Fact]
        public void TheDemolitionScoreCountsTheVaultsThePlayerDestroysAndIsPerfectOnlyWhenTheBombIsRushed()
        {
            PlayerActionManager player = DemolitionTests.Boot();
            var rules = (BuildingLevelRules)LevelManager.instance.levelRules;
            BombDevice[] bombs = rules.gameplayDecorator.devicesParent.GetComponentsInChildren<BombDevice>();
            var scoring = (LevelRulesScoreDelegate)Resources.Load<ScriptableObject>("Rules/Scores/Demolition");
            // The delegate is told that the level started before it is asked for a score.
            scoring.OnLevelStarted(rules);
            // With nothing done yet, the player scores 120, the full health and time points.
            Assert.Equal(120, scoring.ScoreByPlayer(rules, player));
            Assert.Equal("SCORE_NAME_PERFECT", scoring.LocalizedNameForScore(120));
            Assert.False(scoring.IsPerfectScore(rules));
            Assert.Equal(rules.vaults.Length == 0, scoring.IsPerfectScoreAtExit(rules)); // a vault standing spoils it
            scoring.OnLevelStarted(rules);
            foreach (Damageable vault in rules.vaults) DemolitionTests.ShootDown(player, vault);
            // Each vault adds 40 points: two vaults give 120 + 80 = 200.
            Assert.Equal(120 + 40 * rules.vaults.Length, scoring.ScoreByPlayer(rules, player));
            Assert.True(scoring.IsPerfectScoreAtExit(rules));

            // Arming the bomb does not by itself spoil the perfect exit.
            DemolitionTests.Arm(player, rules.gameplayDecorator.detonatorsParent.GetComponentInChildren<BombDetonator>(), bombs[0]);
            Assert.True(bombs[0].armed);
            Assert.True(scoring.IsPerfectScoreAtExit(rules));
            // The wait covers 25 s plus 5 s per bomb, plus ten frames: two bombs at a 0.02 s fixed
            // step give 35 / 0.02 + 10 = 1760 frames.
            GameRun.Frames(Mathf.CeilToInt((25 + 5 * bombs.Length) / Time.fixedDeltaTime) + 10);
            Assert.False(scoring.IsPerfectScoreAtExit(rules));
            Assert.Empty(EngineLoop.exceptions);
        }

        /// <summary>Each score delegate asked at the start of its level, with the single player (click Single): nothing yet
        /// done, so the score is the full health points (plus full target/time points where they count).</summary>
        [Theory]
        [InlineData("RulesBoss", "KillTarget", 80, true, "SCORE_NAME_GOOD")]
        [InlineData("RoomDungeon", "ClearNeighbourhood", 200, true, "SCORE_NAME_PERFECT")]
        public void EachScoreDelegateScoresAPlayerJudgesPerfectionAndNamesTheRank(string scene, string score, int points, bool perfect, string rank)
        {
            GameRun.Boot(scene);
            GameRun.Frames(3);
            GameRun.Click("Single");
            GameRun.Until(() => LevelManager.instance.started, 300);
            LevelRules rules = LevelManager.instance.levelRules;
            var scoring = (LevelRulesScoreDelegate)Resources.Load<ScriptableObject>("Rules/Scores/" + score);
            scoring.OnLevelStarted(rules);
            // GetPlayers may hold null slots, so the first non-null player is used.
            PlayerActionManager player = PlayerActionManager.GetPlayers().First(p => p != null);
            Assert.Equal(points, scoring.ScoreByPlayer(rules, player));
            Assert.Equal(perfect, scoring.IsPerfectScore(rules));
            Assert.Equal(perfect, scoring.IsPerfectScoreAtExit(rules));
            Assert.Equal(rank, scoring.LocalizedNameForScore(points));
            // 201 points, above every maximum in this data, has no rank name.
            Assert.Equal("", scoring.LocalizedNameForScore(201));
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
