/*
 * Drives player characters through inputs set on Rewired's axes and buttons, stepping frames with
 * GameRun. The tests cover movement, carrying, weapons, money and xp, co-op revives, the player
 * detector, and the top-down vehicle's bursts and turbo. Axis 0 moves along x and axis 1 up and
 * down, and the first argument picks which player's input slot is set. The platform tests start
 * through StartLevel. There, holding right reaches a purse that levels player 1 up, so
 * PickALevelUpCard must clear the paused level-up screen before further moves.
 */
using System.Linq;
using Rewired;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Player character, vehicle, co-op revive and player areas.</summary>
    public class PlayerTests
    {
        /// <summary>
        /// Holds a button on one player's slot for the given frames, then releases it and runs one
        /// more frame. The extra frame lets the release register, so two calls in a row make two
        /// separate presses.
        /// </summary>
        static void Press(int rewiredId, ActionKey key, int frames = 2)
        {
            ReInput.SetButton(rewiredId, (int)key, true);
            GameRun.Frames(frames);
            ReInput.SetButton(rewiredId, (int)key, false);
            GameRun.Frames(1);
        }

        /// <summary>The purse on the way levels player 1 up: the level-up screen pauses the game until a card is picked.</summary>
        static void PickALevelUpCard()
        {
            // The pattern match covers the frames before the menu exists, when FindObjectOfType
            // gives null; the wait ends once the cards accept interaction.
            GameRun.Until(() => Object.FindObjectOfType<UIMenuController>() is UIMenuController cards && !cards.stopInteraction, 300);
            Assert.Equal(3, Object.FindObjectsOfType<PerkUI>().Length);
            GameRun.Frames(20); // the cards' click delay
            GameRun.Press(0, ActionKey.MenuSubmit);
            // Submitting a card unpauses the game.
            GameRun.Until(() => !PauseInGame.isPaused);
            GameRun.Frames(10);
        }

        /// <summary>
        /// Transform.Find gives null for a missing child path, so a wrong path throws here instead
        /// of returning null.
        /// </summary>
        static T Get<T>(PlayerActionManager player, string child) where T : Component { return player.transform.Find(child).GetComponent<T>(); }

        /// <summary>Boots the platform level and clicks a mode button, which spawns the characters.</summary>
        static PlayerActionManager[] StartLevel(string mode)
        {
            GameRun.Boot("PlayerLevel");
            GameRun.Click(mode);
            GameRun.Frames(10);
            // The ten frames give the clicked mode button time to spawn the characters before they
            // are collected.
            return FlowTests.Players();
        }

        [Fact]
        public void TheCharacterRunsJumpsCrouchesRollsClimbsAndHitFallsInThePlatformLevel()
        {
            PlayerActionManager player = Assert.Single(StartLevel("Single"));
            PlayerMoveController move = player.moveController;
            Assert.True(move.isLanded);
            bool hitTheGround = false;
            // The or-assignment latches: once a landing reports it ended a hit-fall, later
            // ordinary landings cannot reset the flag.
            move.hitFallingListeners += (controller, justLanded) => hitTheGround |= justLanded;

            ReInput.SetAxis(0, 0, 1);
            GameRun.Frames(20);
            // After 20 frames holding right, running speed is at least 4 and at most 5 percent
            // over maxSpeed.
            Assert.InRange(move.rigidbody.velocity.x, 4f, move.maxSpeed * 1.05f);
            PickALevelUpCard();
            ReInput.SetAxis(0, 0, 0);
            // Jump held for 10 frames lifts the character above a height of 1.5.
            Press(0, ActionKey.Jump, 10);
            Assert.False(move.isLanded);
            Assert.True(player.transform.position.y > 1.5f);
            GameRun.Until(() => move.isLanded);

            ReInput.SetAxis(0, 1, -1);
            GameRun.Frames(2);
            Assert.True(move.isCrouching);
            // Crouching shrinks the box collider's height to 0.8.
            Assert.Equal(0.8f, player.GetComponent<BoxCollider2D>().size.y);
            ReInput.SetAxis(0, 1, 0);
            GameRun.Frames(2);
            Assert.False(move.isCrouching);
            Press(0, ActionKey.Flip);
            Assert.True(move.isFlipping);
            GameRun.Until(() => !move.isFlipping);

            // Into the wall: the slide down it holds while the stick pushes, and a second jump kicks off it.
            ReInput.SetAxis(0, 0, 1);
            // Running right past x 7.6 meets the wall. A jump there starts a slide, still facing
            // right with a y rotation of 0.
            GameRun.Until(() => player.transform.position.x > 7.6f);
            Press(0, ActionKey.Jump);
            Assert.True(move.isDragging);
            Assert.Equal(0f, player.transform.eulerAngles.y);
            GameRun.Frames(2);
            Assert.True(move.isDragging);
            // The slide falls at between 90 and 100 percent of velocityWhenDragging.
            Assert.InRange(move.rigidbody.velocity.y, -move.velocityWhenDragging, -0.9f * move.velocityWhenDragging);
            Press(0, ActionKey.Jump);
            // The kick-off pushes left and up, both faster than 2.
            Assert.True(move.rigidbody.velocity.x < -2f && move.rigidbody.velocity.y > 2f);
            ReInput.SetAxis(0, 0, 0);
            GameRun.Until(() => move.isLanded);

            // Up the ladder, across to the platform, then a hit-fall back down.
            ReInput.SetAxis(0, 0, -1);
            GameRun.Until(() => player.transform.position.x < -3.5f);
            ReInput.SetAxis(0, 0, 0);
            // The 60 idle frames let the character stop before the stick is pushed up into the
            // ladder.
            GameRun.Frames(60);
            ReInput.SetAxis(0, 1, 1);
            GameRun.Frames(60);
            Assert.True(move.isClimbingLadder);
            // While climbing, the character is held on the ladder's x of -6.
            Assert.Equal(-6f, player.transform.position.x);
            Assert.True(player.transform.position.y > 3.5f);
            ReInput.SetAxis(0, 1, 0);
            ReInput.SetAxis(0, 0, -1);
            // Pushing left while jumping leaves the ladder for the platform, where the character
            // lands at a height between 4.75 and 5.
            Press(0, ActionKey.Jump);
            Assert.False(move.isClimbingLadder);
            GameRun.Until(() => move.isLanded);
            ReInput.SetAxis(0, 0, 0);
            Assert.InRange(player.transform.position.y, 4.75f, 5f);
            Press(0, ActionKey.Jump);
            // A jump, then down held with a second jump in the air, starts the hit-fall that lasts
            // until landing.
            ReInput.SetAxis(0, 1, -1);
            Press(0, ActionKey.Jump);
            Assert.True(move.isHitFalling);
            GameRun.Until(() => move.isLanded);
            Assert.True(hitTheGround);
            Assert.False(move.isHitFalling);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheCharacterPicksMoneyToALevelCarriesACrateTakesAShotgunAndSwitchesToIt()
        {
            PlayerActionManager player = Assert.Single(StartLevel("Single"));
            WeaponAttackTriggerer pistol = player.basicWeaponTriggerer;
            int levelUps = 0;
            player.levelListeners += p => levelUps++;

            ReInput.SetAxis(0, 0, 1);
            PickALevelUpCard();
            // By x 1.3 the purse has given 70 money and 70 xp, enough for level 1. The level
            // listener has been called twice by then. The next level needs 65 + 102 = 167 xp, the
            // same figure the xp test expects after level 1.
            GameRun.Until(() => player.transform.position.x > 1.3f);
            Assert.Equal(70, player.money);
            Assert.Equal(70, player.xp);
            Assert.Equal(1, player.currentLevel);
            Assert.Equal(2, levelUps);
            Assert.Equal(65 + 102, player.xpNextLevel);

            // Use next to the crate parents it to the weapon muzzle. While carrying, the character
            // is slower, cannot climb ladders, and the pistol cannot attack.
            Press(0, ActionKey.Use);
            Assert.True(player.isCarryingItem);
            Assert.Equal(player.weaponMuzzle, GameObject.Find("Crate").transform.parent);
            Assert.Equal(3.5f, player.moveController.maxSpeed);
            Assert.False(player.moveController.canClimbLadders);
            Assert.False(pistol.canAttack);

            GameRun.Until(() => player.transform.position.x > 3.2f);
            // Use at the shotgun pickup takes the gun while the crate stays carried; the shotgun
            // is added inactive under the muzzle.
            Press(0, ActionKey.Use);
            ReInput.SetAxis(0, 0, 0);
            Assert.True(player.isCarryingItem);
            Assert.Null(GameObject.Find("ShotgunPickup"));
            WeaponAttackTriggerer shotgun = player.specialWeaponTriggerer;
            Assert.NotNull(shotgun);
            Assert.False(shotgun.gameObject.activeSelf);
            Assert.Equal(player.weaponMuzzle, shotgun.transform.parent);

            // Switching to the secondary weapon works even while carrying.
            Press(0, ActionKey.Switch);
            Assert.Equal(WeaponItemOnSale.WeaponRole.Secondary, player.currentWeaponRole);
            Assert.Same(shotgun, player.currentWeaponTriggerer);
            Assert.True(shotgun.gameObject.activeSelf && !pistol.gameObject.activeSelf);

            // A third Use drops the crate, unparenting it and restoring a max speed of 5; the
            // shotgun can attack only a frame later.
            Press(0, ActionKey.Use);
            Assert.False(player.isCarryingItem);
            Assert.Null(GameObject.Find("Crate").transform.parent);
            Assert.Equal(5f, player.moveController.maxSpeed);
            GameRun.Frames(1);
            Assert.True(shotgun.canAttack);
            Press(0, ActionKey.Switch);
            Assert.Same(pistol, player.currentWeaponTriggerer);
            Assert.True(pistol.gameObject.activeSelf && !shotgun.gameObject.activeSelf);

            // Spending takes from money only: 70 less 30 is 40, and xp stays at 70.
            player.SpendMoney(30);
            Assert.Equal(40, player.money);
            Assert.Equal(70, player.xp);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void InCooperativeTheOtherPlayerRevivesAKnockedOutOneAndTheAreasFollowThePlayers()
        {
            PlayerActionManager[] players = StartLevel("Cooperative");
            Assert.Equal(2, players.Length);
            PlayerActionManager one = players[0], two = players[1];
            float twoStart = two.transform.position.x;
            // Each spawned player carries a marker instance.
            foreach (PlayerActionManager player in players) Assert.NotNull(player.transform.Find("Marker(Clone)"));
            PlayerDetector exit = GameObject.Find("Exit").GetComponent<PlayerDetector>();
            GameObject light = GameObject.Find("Lamp").transform.Find("Light").gameObject;
            GameRun.Frames(10);
            // The lamp's light stays off until player one walks near it.
            Assert.False(light.activeSelf);

            ReInput.SetAxis(0, 0, 1);
            PickALevelUpCard();
            GameRun.Until(() => one.transform.position.x > 5.5f);
            ReInput.SetAxis(0, 0, 0);
            GameRun.Frames(15);
            Assert.True(light.activeSelf);
            // With one of two players inside, the exit counts one but does not report the players
            // as detected.
            Assert.Equal(1, exit.numberOfPlayersDetected);
            Assert.False(exit.arePlayersDetected);
            // Player two's slot got no input, so player two has not moved.
            Assert.Equal(twoStart, two.transform.position.x);

            // 20 raw damage knocks player one out and turns off its move controller.
            one.damageable.ReceiveRawDamage(20, TeamID.BadBoys, one.transform.position, null);
            Assert.True(one.damageable.isDead);
            Assert.False(one.moveController.enabled);
            var selector = Object.FindObjectOfType<PlayersTargetSelector>();
            // Five picks in a row all give the living player two.
            for (int i = 0; i < 5; i++) Assert.Same(two.damageable, selector.SelectTarget(TeamID.BadBoys));

            ReInput.SetAxis(1, 0, 1);
            // Player two walks until within 0.8 of player one, close enough for Use to revive.
            GameRun.Until(() => two.transform.position.x > one.transform.position.x - 0.8f);
            ReInput.SetAxis(1, 0, 0);
            Press(1, ActionKey.Use);
            Assert.False(one.damageable.isDead);
            // The reviver's 10 health is split, 5 each.
            Assert.Equal(5, one.damageable.health);
            Assert.Equal(5, two.damageable.health);
            Assert.True(one.moveController.enabled);
            GameRun.Frames(30);
            // Both players now stand in the exit, so it reports them detected.
            Assert.True(exit.arePlayersDetected);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void SpendingTakesHeldMoneyBeforeTheBankAndXpCrossesOneLevelAtATimeOnlyWhileAlive()
        {
            PlayerActionManager player = Assert.Single(StartLevel("Single"));
            player.money = 10;
            player.savedMoney = 20;
            player.totalMoney = 25;
            // Setting totalMoney keeps savedMoney and puts the difference in money: 25 total with
            // 20 saved leaves 5 held.
            Assert.Equal((5, 20), (player.money, player.savedMoney));
            player.SpendMoney(20);
            // Spending 20 takes the 5 held first and 15 from the bank, leaving 0 held and 5 saved.
            Assert.Equal((0, 5), (player.money, player.savedMoney));
            player.money = -3;
            // A negative money value draws on the bank: 5 saved less 3 leaves 2, with 0 held, so 3
            // is no longer affordable.
            Assert.Equal((0, 2), (player.money, player.savedMoney));
            Assert.False(player.HasEnoughMoneyFor(3));

            player.xp = 200;
            // 200 xp is past the 167 threshold, yet one assignment raises the max level by one
            // only.
            Assert.Equal((1, 167), (player.currentMaxLevel, player.xpNextLevel));
            player.xp = 100;
            // Xp does not go down here: setting it to 100 leaves 200.
            Assert.Equal(200, player.xp);
            player.xp = 201;
            // The next assignment crosses the second level, and the next level then needs 422 xp.
            Assert.Equal((2, 2, 422), (player.currentLevel, player.currentMaxLevel, player.xpNextLevel));

            player.damageable.ReceiveRawDamage(20, TeamID.BadBoys, player.transform.position, null);
            player.xp = 500;
            // While the player is dead, xp raises the max level to 3 but the current level stays
            // at 2, leaving a level pending.
            Assert.Equal((2, 3), (player.currentLevel, player.currentMaxLevel));
            Assert.True(player.HasLevelsPending());
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void AReviveNeedsADownedTargetAndAHealthyReviverAndSplitsTheReviversHealth()
        {
            PlayerActionManager[] players = StartLevel("Cooperative");
            PlayerActionManager one = players[0], two = players[1];
            RespawnPlayer respawn = one.GetComponent<RespawnPlayer>();
            // Revive is called on the downed player's RespawnPlayer with the reviver as argument,
            // and fails while the target is not down.
            Assert.Equal(RespawnPlayer.ReviveResult.Fail, respawn.Revive(two));
            one.damageable.ReceiveRawDamage(20, TeamID.BadBoys, one.transform.position, null);
            // It also fails when the reviver is the downed player itself.
            Assert.Equal(RespawnPlayer.ReviveResult.Fail, respawn.Revive(one));

            two.damageable.ReceiveRawDamage(9, TeamID.BadBoys, two.transform.position, null);
            // With 1 health left, the reviver is refused with NotEnoughHealth and the target stays
            // down.
            Assert.Equal(RespawnPlayer.ReviveResult.NotEnoughHealth, respawn.Revive(two));
            Assert.True(one.damageable.isDead);

            two.damageable.ModifyHealth(2, null);
            Assert.Equal(RespawnPlayer.ReviveResult.Success, respawn.Revive(two));
            // At 3 health the revived player gets 1 and the reviver keeps 2. Half rounded down
            // goes to the revived, just as 10 gave 5 and 5.
            Assert.Equal((1, 2), (one.damageable.health, two.damageable.health));
            Assert.True(one.moveController.enabled);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void APlayerDetectorSeesPlayersSwapInOneFrameAndDropsTheDeadWhenAskedTo()
        {
            PlayerActionManager[] players = StartLevel("Cooperative");
            PlayerActionManager one = players[0], two = players[1];
            PlayerDetector exit = GameObject.Find("Exit").GetComponent<PlayerDetector>();
            int calls = 0;
            exit.listeners += d => calls++;
            // outside is a point away from the exit.
            Vector3 inside = exit.transform.position, outside = new Vector3(-4, 0.8f, 0);

            one.transform.position = inside;
            two.transform.position = outside;
            GameRun.Frames(1);
            Assert.Equal(new[] { one }, exit.playersDetected);
            Assert.Same(one, exit.lastPlayerDetected);
            one.transform.position = outside;
            two.transform.position = inside;
            // Both players swap in a single frame, and the list then holds only the new one.
            GameRun.Frames(1);
            Assert.Equal(new[] { two }, exit.playersDetected);
            Assert.Same(two, exit.lastPlayerDetected);
            // The listener fired once for each frame in which the detected set changed.
            Assert.Equal(2, calls);

            exit.onlyPlayersAlive = true;
            two.damageable.ReceiveRawDamage(20, TeamID.BadBoys, two.transform.position, null);
            GameRun.Frames(1);
            // With onlyPlayersAlive set, the downed player drops out of the list, firing the
            // listener a third time.
            Assert.Empty(exit.playersDetected);
            Assert.Equal(3, calls);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheVehicleDrivesFacingItsWayBurstsAndSkidsToATurbo()
        {
            GameRun.Boot();
            FlowTests.StartSession("Single");
            PlayerActionManager player = FlowTests.Players()[0];
            // The default boot with a Single session gives the player a top-down controller, which
            // this cast needs.
            var move = (TopDownMoveController)player.moveController;
            var turbo = player.GetComponent<TopDownMoveTurboSkidding>();
            var rigidbody = player.GetComponent<Rigidbody2D>();

            ReInput.SetAxis(0, 0, 1);
            GameRun.Frames(40);
            // Driving right switches the animator to its Right controller and reaches within 20
            // percent of maxSpeed.
            Assert.Equal("Right", player.animator.runtimeAnimatorController.name);
            Assert.InRange(rigidbody.velocity.x, move.maxSpeed * 0.8f, move.maxSpeed * 1.2f);
            // The HUD speed text is the velocity's magnitude times 25, rounded.
            Assert.Equal(Mathf.RoundToInt(25 * rigidbody.velocity.magnitude).ToString(), Get<UnityEngine.UI.Text>(player, "HUD/Speed").text);
            // The camera lead sits more than 1 ahead of the vehicle on its way.
            Assert.True(player.transform.Find("CameraLead").position.x > player.transform.position.x + 1f);

            Press(0, ActionKey.Jump);
            // Jump spends a burst, leaving 2, shown on the HUD slider, and pushes the vehicle past
            // 1.5 times maxSpeed.
            Assert.Equal(2, move.bursts);
            Assert.Equal(2, Get<UnityEngine.UI.Slider>(player, "HUD/Bursts").value);
            Assert.True(rigidbody.velocity.x > move.maxSpeed * 1.5f);

            ReInput.SetAxis(0, 0, 0);
            GameRun.Frames(180);
            // 180 idle frames reload the spent burst, back to 3.
            Assert.Equal(3, move.bursts);
            ReInput.SetAxis(0, 1, -1);   // down, over the park below the spawn: the buildings above it are solid
            // Holding Flip while steering down skids and loads the turbo.
            ReInput.SetButton(0, (int)ActionKey.Flip, true);
            GameRun.Frames(30);
            Assert.True(move.skidding);
            Assert.Equal(TopDownMoveTurboSkidding.State.Loading, turbo.state);
            GameRun.Until(() => turbo.turboLoaded, 200);
            GameRun.Frames(5);
            // A loaded turbo shows as HUD particles emitting more than 5 per second.
            Assert.True(Get<ParticleSystem>(player, "HUD").GetEmissionRateOverTime() > 5f);
            float before = rigidbody.velocity.y;
            ReInput.SetButton(0, (int)ActionKey.Flip, false);
            GameRun.Frames(2);
            // Releasing Flip fires the turbo: downward speed grows by more than 3, the skid ends,
            // and the turbo empties.
            Assert.True(rigidbody.velocity.y < before - 3f);
            Assert.False(move.skidding);
            Assert.Equal(TopDownMoveTurboSkidding.State.Empty, turbo.state);
            Assert.Empty(EngineLoop.exceptions);
        }
        [Fact]
        public void BurstsWaitTheirCooldownRunOutAndReloadOneAtATime()
        {
            GameRun.Boot();
            FlowTests.StartSession("Single");
            var move = (TopDownMoveController)FlowTests.Players()[0].moveController;
            GameRun.Frames(1);
            var counts = new System.Collections.Generic.List<int>();
            // The listener records the new burst count on each change.
            move.burstListeners += (controller, newBursts, initial, old) => counts.Add(newBursts);

            Press(0, ActionKey.Jump);
            Press(0, ActionKey.Jump);
            // The second press comes during the cooldown, so only one burst is spent.
            Assert.Equal(new[] { 2 }, counts);
            GameRun.Until(() => move.nextBurstLoaded);
            Press(0, ActionKey.Jump);
            GameRun.Until(() => move.nextBurstLoaded);
            Press(0, ActionKey.Jump);
            // The third spend empties the tank, and the time is taken here.
            float emptied = InGameTime.time;
            GameRun.Until(() => move.nextBurstLoaded);
            Press(0, ActionKey.Jump);
            // The press with no bursts left changes nothing, so the counts keep three entries.
            Assert.Equal(new[] { 2, 1, 0 }, counts);
            // The last burst adds the empty-tank penalty to the reload.
            GameRun.Until(() => move.bursts == 1, 400);
            // The first burst comes back between 5.4 and 5.6 seconds after emptying.
            Assert.InRange(InGameTime.time - emptied, 5.4f, 5.6f);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
