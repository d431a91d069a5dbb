using System.Linq;
using Rewired;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The BlackGateBuilding mission (the black-gate run, the freight elevator, the kill-and-escape rules,
    /// score and reward): each gate in the start area's wall holds its entrance. Its building is three rooms stacked from
    /// the bottom to the roof with shafts between them; the freight elevator, run by its lever, locks at each stop until
    /// the room's waves are dead; the roof's boss comes as the car arrives, and its death starts the escape's countdown
    /// (11 s a room of the main path) to the roof's exit.</summary>
    public class BlackGateTests
    {
        /// <summary>Closes the instructions, rides up a floor (the car locked there until its wave is dead) and on to the
        /// roof, and shoots its boss: the level is won and the countdown runs.</summary>
        static LevelRulesKillAndEscape KillTheBoss()
        {
            GameRun.Frames(30);
            GameRun.Press(ReInput.SystemPlayerId, ActionKey.MenuBack);
            Assert.True(LevelManager.instance.started);
            var rules = (LevelRulesKillAndEscape)LevelManager.instance.levelRules;
            Room[] rooms = ((RoomRandomBuilder)rules.levelBuilder).createdRooms;
            Assert.Equal(new[] { "Top", "Floor", "Bottom" }, rooms.Select(r => r.name.Replace("(Clone)", "")));
            ElevatorIndustrial car = Object.FindObjectOfType<ElevatorIndustrial>();
            Troop boss = null;
            rules.bossCreatedListeners += t => boss = t;

            GameRun.Press(0, ActionKey.Use);
            GameRun.Until(() => car.currentFloor == 1 && !car.isMoving, 300);
            Assert.True(rooms[1].activated);
            Assert.False(car.operative);
            GameRun.Until(() => car.operative, 600);
            GameRun.Press(0, ActionKey.Use);
            GameRun.Until(() => car.currentFloor == 2 && !car.isMoving, 300);
            Assert.NotNull(boss);
            for (int shots = 0; shots < 10 && !rules.bossKilled; shots++) GameRun.Press(0, ActionKey.Shot);
            Assert.True(boss.damageable.isDead);
            Assert.Equal((LevelManager.State.ENDED, LevelManager.CompletionType.SUCCESS), (LevelManager.instance.state, LevelManager.instance.result));
            Assert.InRange(rules.secondsLeft, 32f, 33f);
            CountDownUI countDown = UIStack.instance.currentUI.GetComponentInChildren<CountDownUI>();   // the escape's time, over the HUD
            Assert.StartsWith("00:3", countDown.transform.Find("Time").GetComponent<UILabel>().text);
            return rules;
        }

        [Fact]
        public void TheGatesBuildingIsLostWhenTheEscapeRunsOutAndWonByReachingTheRoofsExitInTime()
        {
            Mission mission = MissionTests.EnterFromTheMap(Mission.MissionType.BlackGateBuilding, 33);
            KillTheBoss();
            Animator countDown = Object.FindObjectOfType<CountDownUI>().GetComponent<Animator>();
            GameRun.Until(() => countDown.GetBool(HashedParameters.B_LOW), 1700);
            GameRun.Until(() => LevelManager.instance.result == LevelManager.CompletionType.MISSION_LOST, 1700);
            MissionTests.PassLoader("Level_Tank");
            Assert.Equal(Mission.State.Pending, mission.state);

            // Back at the gate: in again, and out by the roof's exit in time.
            GameRun.Press(0, ActionKey.Use);
            GameRun.Press(0, ActionKey.MenuSubmit);
            MissionTests.PassLoader(mission.sceneName);
            LevelRulesKillAndEscape rules = KillTheBoss();
            PlayerActionManager player = FlowTests.Players()[0];
            ReInput.SetAxis(0, 0, 1f);
            GameRun.Until(() => LevelManager.instance.playersExited, 200);
            ReInput.SetAxis(0, 0, 0f);
            UIResultRewardSummary result = null;
            GameRun.Until(() => (result = Object.FindObjectOfType<UIResultRewardSummary>()) != null && result.isLoaded);
            Assert.Equal(250, rules.ScoreByPlayer(player));   // all the boss's damage, no health lost, a quick escape
            // The reward paid levels him up: the cards, over the results, take the submit once they take input.
            GameRun.Until(() => Object.FindObjectOfType<UIMenuController>() is UIMenuController cards && !cards.stopInteraction, 300);
            Assert.Equal(175, player.money);
            GameRun.Frames(20);
            GameRun.Press(0, ActionKey.MenuSubmit);
            GameRun.Until(() => UIStack.instance.currentUI.name == "MissionComplete(Clone)");
            GameRun.Press(0, ActionKey.MenuSubmit);
            Assert.Equal("Ended(Clone)", UIStack.instance.currentUI.name);
            GameRun.Frames(30);
            GameRun.Press(ReInput.SystemPlayerId, ActionKey.MenuSubmit);
            MissionTests.PassLoader("Level_Tank");
            Assert.Equal(Mission.State.Success, mission.state);
            Assert.Equal(1, MissionManager.instance.GetDifficultyLevelForMissionType(Mission.MissionType.BlackGateBuilding));
            Assert.Equal(175, FlowTests.Players()[0].money);
            Assert.Empty(EngineLoop.exceptions);
        }

        /// <summary>The host's black-gate run: the reward's level up deals its cards over the results; a submit while they
        /// are dealt picks nothing and leaves the results behind them alone, one after picks a card; the results and the
        /// end screen left, the game runs on the map and the vehicle drives.</summary>
        [Fact]
        public void ALevelUpCardPickedBySubmitOverTheResultsLeavesTheVehicleDrivingOnTheMap()
        {
            const string inputs = "Missions/blackgatebuilding-inputs.txt";
            MissionTests.StartSingle();
            MissionTests.Play(inputs, 2060);
            Assert.Equal("PerkSelection(Clone)", UIStack.instance.currentUI.name);
            MissionTests.Play(inputs, 2170);
            Assert.Equal("MissionComplete(Clone)", UIStack.instance.currentUI.name);
            MissionTests.Play(inputs, 2259);
            Assert.False(PauseInGame.isPaused);
            PlayerActionManager vehicle = Assert.IsType<TankActionManager>(Assert.Single(FlowTests.Players()));
            Assert.Equal(1, PerksManager.instance.PerkLevelForPlayer(Resources.Load<GenericPerk>("Perks/Vampire"), vehicle.playerID));
            float y = vehicle.transform.position.y;
            MissionTests.Play(inputs, 2320);
            Assert.True(vehicle.transform.position.y < y - 3f, "the vehicle drove down from " + y + ": " + vehicle.transform.position);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void APlayerWhoWalksLeftOnTheRoofStopsAtItsParapet()
        {
            MissionTests.StartSingle();
            MissionTests.Play("Missions/blackgate-left-inputs.txt", 2040);
            Vector3 position = Assert.Single(FlowTests.Players()).transform.position;
            Assert.True(Vector3.Distance(new Vector3(-4.7f, 0.8f), position) < 0.01f, "at the roof's left parapet: " + position);
        }
    }
}
