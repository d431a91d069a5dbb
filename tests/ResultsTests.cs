using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>Results, rewards and statistics.</summary>
    public class ResultsTests
    {
        [Fact]
        public void AWonMissionGrantsEachRewardOnceShowsItsNewsAndMovesOn()
        {
            GameRun.Boot("ResultsLobby");
            GameRun.Click("Play");
            GameRun.Frames(10);
            GameRun.Press(0, ActionKey.MenuSubmit);
            PlayerActionManager player = Assert.Single(FlowTests.Players());
            Animator banner = GameObject.Find("Banner").GetComponent<Animator>();
            GameRun.Frames(30);
            Assert.Null(GameObject.Find("Key"));
            GameRun.Press(ReInput.SystemPlayerId, ActionKey.MenuBack);
            Assert.True(banner.GetBool(HashedParameters.TR_VICTORY));
            GameRun.Until(() => LevelManager.instance.playersExited, 60);
            GameRun.Frames(60);
            Assert.Equal(20, player.money);
            // One press moves on by one reward (the result's 3), not on to the skill card as well.
            GameRun.Press(0, ActionKey.MenuSubmit);
            GameRun.Frames(30);
            Assert.Equal(20 + 3, player.money);
            Assert.Null(Object.FindObjectOfType<UIPerkRewardSummary>());
            for (int i = 0; i < 12 && UIStack.instance.currentUI.name != "Ended(Clone)"; i++)
            {
                GameRun.Press(0, ActionKey.MenuSubmit);
                GameRun.Frames(30);
            }
            Assert.Equal(20 + 3 + 100, player.money);
            // The skill reward's one card (no pick before its 2 s are up: the card is picked for the player).
            Assert.Equal(1, PerksManager.instance.PerkLevelForPlayer(Resources.Load<GenericPerk>("Perks/Toughness"), 1));
            Assert.Equal(30, player.damageable.initialHealth);
            Assert.Equal("NEWS_TUTORIAL_SUCCESS", Object.FindObjectOfType<BreakingNewsUI>().GetComponentInChildren<UILabel>().text);

            GameRun.Press(ReInput.SystemPlayerId, ActionKey.MenuSubmit);
            GameRun.Frames(10);
            Assert.Equal("Level_Tank", SceneManager.GetActiveScene().name);
            Assert.Equal(20 + 3 + 100, player.money);
            CharacterStatistics session = StatisticsManager.instance.SessionStatisticsForPlayer(1);
            Mission.MissionStats stats = session.missionStats[Mission.MissionType.Tutorial];
            Assert.Equal((1, 1), (stats.timesTried, stats.timesSucceeded)); // recorded at the level end, not again on the next scene load
            Assert.Equal(20 + 3 + 100, session.money); // the rewards, had after the level end, too
            Assert.Empty(EngineLoop.exceptions);
        }

        /// <summary>The lobby mission's unlock reward: outside the city (area -1) there is nothing to unlock; in the city's
        /// first area, of its two weapons (one shown in its stores from the start) the reward shows the other.</summary>
        [Fact]
        public void TheUnlockRewardShowsAWeaponOfTheCityAreaStillHiddenAndNothingOutsideTheCity()
        {
            GameRun.Boot("ResultsLobby");
            var reward = GameObject.Find("Unlock").GetComponent<MissionReward_UnlockWeapon>();
            Assert.Null(reward.CreateRewardUIForPlayer(null, null));
            reward.GrantReward(null);
            Assert.False(reward.isGranted);

            GameSessionManager.instance.currentCityArea = 0; // as the city sets it when the vehicle drives into that area
            ItemOnSale[] items = GameSessionManager.instance.AvailableItemsAtArea(0);
            Assert.Equal(new[] { false, true }, items.Select(item => item.hiddenAtStart).OrderBy(hidden => hidden));
            reward.CreateRewardUIForPlayer(null, null);
            reward.GrantReward(null);
            Assert.True(reward.isGranted);
            Assert.All(items, item => Assert.False(item.hiddenAtStart));
            Assert.Empty(EngineLoop.exceptions);
        }

        /// <summary>The lobby mission's weapon-upgrade reward, for a player who holds every gun upgrade at level 1 (as bought
        /// in the stores): two of them, drawn at random, may now be raised to level 2.</summary>
        [Fact]
        public void TheWeaponUpgradeRewardUnlocksTheNextLevelOfTwoUpgradesThePlayerHolds()
        {
            GameRun.Boot("ResultsLobby");
            GameRun.Click("Play");
            GameRun.Frames(10);
            GameRun.Press(0, ActionKey.MenuSubmit);
            PlayerActionManager player = Assert.Single(FlowTests.Players());
            GenericPerk[] upgrades = Resources.LoadAll<GameObject>("GunUpgrades").Select(g => g.GetComponent<GenericPerk>()).ToArray();
            foreach (GenericPerk perk in upgrades) PerksManager.instance.SelectPerkForPlayer(player, perk);
            var reward = GameObject.Find("Upgrade").GetComponent<MissionReward_WeaponUpgrade>();
            Assert.Null(reward.CreateRewardUIForPlayer(player, null));
            int[] unlocked = upgrades.Select(perk => PerksManager.instance.PerkByIDUnlockedLevelForPlayer(perk.ID, 1)).ToArray();
            Assert.Equal(2, unlocked.Count(level => level == 2));
            Assert.Equal(upgrades.Length - 2, unlocked.Count(level => level == 1));
            Assert.Empty(EngineLoop.exceptions);
        }

            /// <summary>Plays the defend level in the given mode until every player is dead (the first killed by the last): the level's rules push the game-over screen.</summary>
        static PlayerActionManager[] LoseDefend(string mode)
        {
            GameRun.Boot("ResultsDefend");
            GameRun.Click(mode);
            GameRun.Frames(5);
            PlayerActionManager[] players = FlowTests.Players();
            players[0].money += 5;
            players[0].damageable.ForceDeath(players[players.Length - 1].transform);
            if (players.Length > 1)
                players[1].damageable.ForceDeath();
            Assert.Equal(LevelManager.CompletionType.DEAD, LevelManager.instance.result);
            GameRun.Frames(2);
            return players;
        }

        [Fact]
        public void TheLossSummaryTellsASelfKillFromATeamKillAndComparesEachPlayerWithTheOther()
        {
            LoseDefend("Single");
            Assert.StartsWith("LOSS_SELF_SINGLE_", GameObject.Find("Message").GetComponent<UILabel>().text);
            CharacterStatistics stats = StatisticsManager.instance.SessionStatisticsForPlayer(1);
            Assert.Equal((1, -1, 5), (stats.deaths, stats.lastKiller, stats.money));

            LoseDefend("Cooperative");
            Assert.StartsWith("LOSS_TR_MULTI_", GameObject.Find("Message").GetComponent<UILabel>().text);
            PlayerStatisticsUI[] panels = Object.FindObjectsOfType<PlayerStatisticsUI>().OrderBy(p => p.playerID).ToArray();
            Assert.Equal(new[] { 1, 2 }, panels.Select(p => p.playerID));
            Assert.Equal(panels[0].betterColor, panels[0].moneyLabel.color);
            Assert.Equal(panels[1].worseColor, panels[1].moneyLabel.color);
            Assert.Equal("+$5 / -$0", panels[0].moneyLabel.text);
            Assert.Equal(new[] { -2, 0 }, new[] { 1, 2 }.Select(id => StatisticsManager.instance.SessionStatisticsForPlayer(id).lastKiller));
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
