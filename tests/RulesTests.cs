using System.Linq;
using Rewired;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Level lifecycle, mission rules, scoring, results and statistics (J09–J13).</summary>
    public class RulesTests
    {
        static void Press(int player, ActionKey key)
        {
            ReInput.SetButton(player, (int)key, true);
            GameRun.Frames(2);
            ReInput.SetButton(player, (int)key, false);
            GameRun.Frames(2);
        }

        [Fact]
        public void AMissionLevelLoadsStartsReachesItsGoalAndExitsIntoTheRewards()
        {
            GameRun.Boot("RulesLobby");
            GameRun.Click("Play");
            GameRun.Frames(10);
            LevelManager level = LevelManager.instance;
            Assert.Equal(LevelManager.State.CREATING, level.state);
            Assert.Empty(FlowTests.Players());

            Press(0, ActionKey.MenuSubmit);
            Assert.Equal(LevelManager.State.WAITING, level.state);
            PlayerActionManager player = Assert.Single(FlowTests.Players());
            Assert.Equal("Instructions(Clone)", UIStack.instance.currentUI.name);

            GameRun.Frames(30);
            Press(ReInput.SystemPlayerId, ActionKey.MenuBack);
            Assert.True(level.state == LevelManager.State.ENDED || level.state == LevelManager.State.EXITED, "the tutorial is won as it starts");
            Assert.Equal(LevelManager.CompletionType.SUCCESS, level.result);
            ZonePlotter zone = Object.FindObjectOfType<ZonePlotter>();
            Assert.Equal(new Vector3(-3, -1, 0), zone.vectorObject.vectorLine.points3[0]);
            GameRun.Until(() => level.playersExited, 60);
            Assert.Equal(Mission.State.Success, MissionManager.instance.lastMission.state);
            Assert.NotNull(UIStack.instance.currentUI.GetComponent<UIMissionCompleteMultiMenu>());
            GameRun.Frames(2);
            Assert.Equal(20, player.money);

            bool resultsDone = false;
            level.levelResultsListener += () => resultsDone = true;
            GameRun.Frames(30);
            Assert.Equal("FINISH_REWARDS", Object.FindObjectOfType<UIMissionCompletePlayerSummary>().rewardInstructionsLabel.text);
            Press(0, ActionKey.MenuSubmit);
            Assert.Equal("Ended(Clone)", UIStack.instance.currentUI.name);
            GameRun.Frames(30);
            Press(ReInput.SystemPlayerId, ActionKey.MenuSubmit);
            Assert.True(resultsDone);
            Assert.Equal(20, player.money);
            Assert.Empty(EngineLoop.exceptions);
        }
    
        /// <summary>Boots the defend level, picks the single mode and lets the level start (no instructions screen).</summary>
        static PlayerActionManager StartDefendLevel()
        {
            GameRun.Boot("RulesDefend");
            GameRun.Click("Single");
            GameRun.Frames(5);
            Assert.Equal(LevelManager.State.STARTED, LevelManager.instance.state);
            return Assert.Single(FlowTests.Players());
        }

        [Fact]
        public void DefendIsMissedWhenTheTargetFallsAndLostWhenThePlayersDie()
        {
            StartDefendLevel();
            LevelRulesDefend rules = Object.FindObjectOfType<LevelRulesDefend>();
            Damageable target = Assert.Single(rules.damageableTargets);
            PlayerDetector exit = GameObject.Find("Exit").GetComponent<PlayerDetector>();
            Assert.False(exit.enabled);
            target.ForceDeath();
            GameRun.Frames(2);
            Assert.True(LevelManager.instance.isEnded);
            Assert.Equal(LevelManager.CompletionType.MISSION_MISSED, LevelManager.instance.result);
            Assert.True(exit.enabled);

            PlayerActionManager player = StartDefendLevel();
            exit = GameObject.Find("Exit").GetComponent<PlayerDetector>();
            player.damageable.ForceDeath();
            GameRun.Frames(2);
            Assert.Equal(LevelManager.CompletionType.DEAD, LevelManager.instance.result);
            Assert.False(exit.enabled);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
