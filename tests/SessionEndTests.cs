using System.IO;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>Lives, game over and the end of a session (issue 38: J02, J06, J13, J16).</summary>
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

        /// <summary>A session on Normal wins the gate's building, whose reward's level up gives the player a skill perk
        /// (the card picked for him when its time is up), then dies three times in the nearest mission. Leaving the
        /// game-over screen ends the session: the save is written and the main menu loads; the next session's map offers
        /// that perk, and the next boot reads the save.</summary>
        [Fact]
        public void LeavingTheGameOverEndsTheSessionWhoseSaveTheNextBootReadsAndWhosePerkTheNextSessionOffers()
        {
            GameRun.Boot(seed: 33);
            GameRun.Click("Normal");
            Host.Menu.ChooseMode(GameMode.Single);
            Host.Start.Run(2045 - Time.frameCount, GameRun.Inputs("Missions/blackgatebuilding-inputs.txt"));
            PlayerActionManager player = FlowTests.Players()[0];
            GameRun.Until(() => UIStack.instance.currentUI.name == "MissionComplete(Clone)", 1600);
            GenericPerk perk = PerksManager.instance.GetPerkFromID(Assert.Single(PerksManager.instance.PerksGrantedToPlayer(player)).perkID);
            Assert.Equal(GenericPerk.PerkCategory.Skill, perk.category);
            GameRun.Press(0, ActionKey.MenuSubmit);
            GameRun.Frames(30);
            GameRun.Press(ReInput.SystemPlayerId, ActionKey.MenuSubmit);
            MissionTests.PassLoader("Level_Tank");

            PlayerMissionSelector selector = Object.FindObjectOfType<PlayerMissionSelector>();
            while (selector.selectedMission.missionType != Mission.MissionType.DefendSupplies) GameRun.Press(0, ActionKey.Switch);
            MissionTests.DriveTo(MissionEntrance.EntranceForMission(selector.selectedMission));
            for (int lives = 2; lives >= 0; lives--)
            {
                GameRun.Press(0, ActionKey.Use);
                GameRun.Press(0, ActionKey.MenuSubmit);
                MissionTests.PassLoader("Mission_DefendSupplies");
                GameRun.Frames(30);
                GameRun.Press(ReInput.SystemPlayerId, ActionKey.MenuBack);
                GameRun.Until(() => FlowTests.Players()[0].damageable.isDead, 600);
                if (lives == 0) break;
                MissionTests.PassLoader("Level_Tank");
                Assert.Equal(lives - 1, CharacterDataManager.instance.LivesLeft());
            }
            Assert.Equal("GameOver(Clone)", UIStack.instance.currentUI.name);

            GameRun.Frames(30);
            GameRun.Press(ReInput.SystemPlayerId, ActionKey.MenuSubmit);
            Assert.Equal("Boot", SceneManager.GetActiveScene().name);
            Assert.Equal(GameSessionManager.SessionState.Ended, GameSessionManager.instance.state);
            float saved = GameSessionManager.instance.totalSessionTime;
            Assert.Contains("\"mTotalSessionTime\":" + saved.ToString(System.Globalization.CultureInfo.InvariantCulture),
                File.ReadAllText(Path.Combine(Application.persistentDataPath, "SavesDir", "SaveData_0")));

            GameRun.Click("Single");
            GameRun.Until(() => UISceneLoader.current.state == UISceneLoader.State.WAITING_INPUT);
            GameRun.Press(0, ActionKey.MenuSubmit);
            GameRun.Frames(2);
            Assert.Equal("PreviousPerks(Clone)", UIStack.instance.currentUI.name);
            Assert.Same(perk, Assert.Single(Object.FindObjectsOfType<PerkUI>()).perk);
            UIMenuController panel = Object.FindObjectOfType<UIMenuController>();
            GameRun.Until(() => !panel.stopInteraction, 200);
            GameRun.Frames(30);
            GameRun.Press(0, ActionKey.MenuSubmit);
            GameRun.Until(() => LevelManager.instance.started, 100); // the screen closed once chosen
            Assert.Equal(0, GameSessionManager.instance.PlayersWithPerksPending()); // and is not offered again
            Assert.Empty(EngineLoop.exceptions);

            GameRun.Reboot();
            Assert.Equal(saved, GameSessionManager.instance.sessionData.totalSessionTime);
        }
    }
}
