using System.IO;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>Lives, game over and the end of a session.</summary>
    public class SessionEndTests
    {
        /// <summary>The host's runs of a session on Normal (two lives) whose player stands still in the nearest mission:
        /// dead with a life left, a life is spent and the map loads (the vehicle's HUD shows the one left); dead three
        /// times, the last after shooting an enemy dead, the game-over screen shows the session's statistics.</summary>
        [Fact]
        public void APlayerWhoDiesWithALifeLeftIsBackOnTheMapWithOneLifeLessAndAtNoneTheGameIsOver()
        {
            string output = GameRun.RunHost("680", "--seed", "33", "--inputs", "Missions/gameover-inputs.txt");
            Assert.Contains("HUD HUD(Clone): P1 | 1 | 20/20", output);
            Assert.EndsWith("scene Level_Tank", output.TrimEnd());

            output = GameRun.RunHost("1600", "--seed", "33", "--inputs", "Missions/gameover-inputs.txt");
            // His name, killer, health lost and deaths, money, then weapons picked, damage done, kills and average damage.
            Assert.Contains("Screen GameOver(Clone): P1 | PLAYER_KILLED_BY | 30 (3 DEATHS) | +$4 / -$0 | 0 | 3 | 1 | 1 | LOSS_SINGLE_", output);
        }

        /// <summary>The main menu's language buttons step through English and Spanish; a session on Easy (the difficulty
        /// when none is chosen) starts its player with the profile's extra life once the character joins.</summary>
        [Fact]
        public void TheMainMenusLanguageButtonsStepAndAnEasySessionGivesTheExtraLife()
        {
            GameRun.Boot();
            GameRun.Click("LanguageNext");
            Assert.Equal("Spanish", Localization.language);
            GameRun.Click("LanguagePrevious");
            Assert.Equal("English", Localization.language);

            MissionTests.EnterFromTheMap(Mission.MissionType.DefendSupplies, 33);
            Assert.Equal(3, CharacterDataManager.instance.LivesLeft());
            Assert.Empty(EngineLoop.exceptions);
        }

        /// <summary>The host's inputs for the last session's perks: a session on Normal wins the gate's building, whose
        /// reward's level up gives the player a skill perk (the card picked by submit), then dies three
        /// times in DefendSupplies. Leaving the game-over screen ends the session: the save is written and the main menu
        /// loads; the next session's map offers that perk, submit picks it and the player joins the next mission with it;
        /// the next boot reads the save.</summary>
        [Fact]
        public void LeavingTheGameOverEndsTheSessionWhoseSaveTheNextBootReadsAndWhosePerkTheNextSessionOffers()
        {
            const string inputs = "Missions/previous-perks-inputs.txt";
            GameRun.Boot(seed: 33);
            MissionTests.Play(inputs, 2175);
            Assert.Equal("MissionComplete(Clone)", UIStack.instance.currentUI.name);
            GenericPerk perk = PerksManager.instance.GetPerkFromID(Assert.Single(PerksManager.instance.PerksGrantedToPlayer(FlowTests.Players()[0])).perkID);
            Assert.Equal(GenericPerk.PerkCategory.Skill, perk.category);

            MissionTests.Play(inputs, 4922);
            Assert.Equal("GameOver(Clone)", UIStack.instance.currentUI.name);
            MissionTests.Play(inputs, 4937);
            Assert.Equal("Boot", SceneManager.GetActiveScene().name);
            Assert.Equal(GameSessionManager.SessionState.Ended, GameSessionManager.instance.state);
            float saved = GameSessionManager.instance.totalSessionTime;
            Assert.Contains("\"mTotalSessionTime\":" + saved.ToString(System.Globalization.CultureInfo.InvariantCulture),
                File.ReadAllText(Path.Combine(Application.persistentDataPath, "SavesDir", "SaveData_0")));

            MissionTests.Play(inputs, 5042);
            Assert.Equal("PreviousPerks(Clone)", UIStack.instance.currentUI.name);
            Assert.Same(perk, Assert.Single(Object.FindObjectsOfType<PerkUI>()).perk);
            MissionTests.Play(inputs, 5652);
            Assert.Equal(0, GameSessionManager.instance.PlayersWithPerksPending()); // not offered again
            Assert.Equal("Mission_DefendSupplies", SceneManager.GetActiveScene().name);
            Assert.Equal(1, PerksManager.instance.PerkLevelForPlayer(perk, 1));
            Assert.Empty(EngineLoop.exceptions);

            GameRun.Reboot();
            Assert.Equal(saved, GameSessionManager.instance.sessionData.totalSessionTime);
        }
    }
}
