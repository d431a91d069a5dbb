/*
 * Checks the game's input layer in three test classes: per-player keys, the menu pad and vibration
 * in InputTests, on-screen key glyphs in GlyphTests, and the controls screen's remapping in
 * RemapTests. Each test boots, sets keys, axes or pad elements through ReInput, then runs frames,
 * because the input manager reads a change only once a frame has passed. Listeners on a UserInput
 * log each event as action and state, so tests compare whole ordered sequences. The pad identity,
 * axes and buttons held by InputTests are shared with RemapTests.
 */
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class InputTests
    {
        /// <summary>
        /// Shared with RemapTests so both connect the same kind of pad; element 0 is Left Stick X,
        /// as the menu pad test shows by moving player one left with it at -1.
        /// </summary>
        internal static readonly Guid Pad = new Guid("5a1ee1c7-0000-4000-8000-000000000360");
        internal static readonly string[] PadAxes = { "Left Stick X", "Left Stick Y" };
        internal static readonly string[] PadButtons = { "A", "B", "X", "Y", "Left Shoulder", "Right Shoulder", "View", "Menu" };

        /// <summary>Boots and lets the manager (loaded from Resources as the game does) make its inputs.</summary>
        static UserInputManager Start()
        {
            GameRun.Boot();
            UserInputManager manager = UserInputManager.instance;
            // The two frames let the manager make its per-player inputs; tests only ask for them
            // after.
            GameRun.Frames(2);
            return manager;
        }

        static List<string> Listen(UserInput input)
        {
            // Each key event is logged as action then state, such as "Jump Down", in arrival
            // order.
            var events = new List<string>();
            input.keyListeners += (k, s) => events.Add(k + " " + s);
            return events;
        }

        static void Key(KeyCode key, bool down, int frames = 1)
        {
            // The key is set first and frames run after, so the change is read before the caller's
            // asserts; the default is one frame.
            ReInput.SetKey(key, down);
            GameRun.Frames(frames);
        }

        /// <summary>A host input line for a player in a level that has none (Arena) is logged and skipped, as a click on a
        /// missing object is, and the run goes on to its end.</summary>
        [Fact]
        public void AnInputLineForAPlayerWhereThereIsNoneIsLoggedAndTheRunGoesOn()
        {
            // Runs 40 frames; the output must show both the skipped line and the run reaching its
            // end.
            string output = GameRun.RunHost("40", "--scene", "Arena", "--inputs", "Arena/presentation-inputs.txt");
            Assert.Contains("Inputs: no player 0 for Use", output);
            Assert.Contains("Ran 40 frames", output);
        }

        [Fact]
        public void EachPlayerReadsItsOwnKeysAsDirectionsAndKeyStates()
        {
            UserInputManager manager = Start();
            UserInput one = manager.UserInputForID(1, false), two = manager.UserInputForID(2, false);
            Assert.True(manager.DefaultUIUserInput().isDefaultUser);
            List<string> ones = Listen(one), twos = Listen(two);

            // D and UpArrow are set without a frame so the single frame in Key reads all three
            // keys at once: D moves player one right, UpArrow moves player two up, and K is player
            // one's Jump, reaching only his listener.
            ReInput.SetKey(KeyCode.D, true);
            ReInput.SetKey(KeyCode.UpArrow, true);
            Key(KeyCode.K, true);
            Assert.Equal(new Vector3(1f, 0f, 0f), one.directionalInput);
            Assert.Equal(new Vector3(0f, 1f, 0f), two.directionalInput);
            Assert.Equal(new[] { "Jump Down" }, ones);
            Assert.Empty(twos);

            // Held four more frames, K's release gives Up and then Click.
            GameRun.Frames(4);
            Key(KeyCode.K, false);
            Assert.Equal(new[] { "Jump Up", "Jump Click" }, ones.GetRange(ones.Count - 2, 2));
            ones.Clear();
            // Held 20 frames, the release still ends in Up, with no Click logged after it.
            Key(KeyCode.K, true, 20);
            Key(KeyCode.K, false);
            Assert.Equal("Jump Up", ones[ones.Count - 1]);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void UiControlsReadTheMenuAxesAndActionsUntilTheGameResumes()
        {
            UserInputManager manager = Start();
            UserInput one = manager.UserInputForID(1, false);
            List<string> ones = Listen(one);

            // With UI controls loaded, DownArrow reads as player one's downward direction and
            // Return as MenuSubmit.
            manager.LoadUIControls(true);
            ReInput.SetKey(KeyCode.DownArrow, true);
            Key(KeyCode.Return, true);
            Assert.Equal(new Vector3(0f, -1f, 0f), one.directionalInput);
            Assert.Equal(new[] { "MenuSubmit Down" }, ones);

            manager.LoadUIControls(false);
            // Pausing switches the input to UI controls even with them unloaded, and resuming
            // switches back.
            manager.OnGamePaused(true);
            Assert.True(one.useUIControls);
            manager.OnGamePaused(false);
            Assert.False(one.useUIControls);
            // One frame after resuming, the still-held DownArrow gives no direction.
            GameRun.Frames(1);
            Assert.Equal(Vector3.zero, one.directionalInput);
        }

        [Fact]
        public void APadUsedInTheMenusGoesToTheFirstPlayerWithoutOneAndLeavesOnDisconnect()
        {
            UserInputManager manager = Start();
            UserInput one = manager.UserInputForID(1, false), two = manager.UserInputForID(2, false);
            int first = ReInput.ConnectJoystick(Pad, PadAxes, PadButtons);
            int second = ReInput.ConnectJoystick(Pad, PadAxes, PadButtons);
            // The listener is on the default UI input, which gets menu events whoever presses.
            List<string> menu = Listen(manager.DefaultUIUserInput());

            // Pressing and releasing element 2 of the second pad in the menu gives Jump Down there
            // and assigns that pad to player one, the first player without one; player two gets
            // none.
            ReInput.SetJoystickElement(second, 2, 1f);
            GameRun.Frames(1);
            ReInput.SetJoystickElement(second, 2, 0f);
            GameRun.Frames(1);
            Assert.Contains("Jump Down", menu);
            Assert.True(one.HasController(ControllerType.Joystick, second));
            Assert.False(two.isUsingJoystick);

            // A second press of the same pad still leaves player two without a pad.
            ReInput.SetJoystickElement(second, 2, 1f);
            GameRun.Frames(1);
            ReInput.SetJoystickElement(second, 2, 0f);
            GameRun.Frames(1);
            Assert.False(two.isUsingJoystick);

            // Only the assigned pad moves player one: the first pad's stick held left gives no
            // direction, the second pad's gives (-1, 0, 0).
            ReInput.SetJoystickElement(first, 0, -1f);
            GameRun.Frames(1);
            Assert.Equal(Vector3.zero, one.directionalInput);
            ReInput.SetJoystickElement(second, 0, -1f);
            GameRun.Frames(1);
            Assert.Equal(new Vector3(-1f, 0f, 0f), one.directionalInput);

            // The disconnect takes the pad from player one at once, with no frame run.
            ReInput.DisconnectJoystick(second);
            Assert.False(one.HasController(ControllerType.Joystick, second));
            Assert.False(one.isUsingJoystick);
        }

        [Fact]
        public void VibrationIsAChoiceKeptPerPlayer()
        {
            UserInputManager manager = Start();
            UserInput one = manager.UserInputForID(1, false);
            // The choice is written to the saved prefs under player 1's key; reading false with a
            // default of true shows it was stored. Player two keeps its own setting, still
            // enabled.
            one.SetVibrationEnabled(false);
            Assert.False(one.IsVibrationEnabled());
            Assert.False(CustomPlayerPrefs.GetBool("VIBRATION_ON_1", true));
            Assert.True(manager.UserInputForID(2, false).IsVibrationEnabled());
        }

        [Fact]
        public void AnInputTriggererActsOncePerKeyOfAnyPlayer()
        {
            GameRun.Boot();
            var go = new GameObject("PressStart");
            var triggerer = go.AddComponent<ActionTriggererOnInput>();
            // Any player's input counts, the triggerer stays on after acting, and only Shot going
            // Down acts.
            triggerer.useAnyInput = true;
            triggerer.disableOnAct = false;
            triggerer.actionKeys = new[] { ActionKey.Shot };
            triggerer.statesToTrigger = KeyState.Down;
            int acts = 0;
            triggerer.actionEvents.AddListener(() => acts++);
            // Three frames let the new component start before keys are pressed.
            GameRun.Frames(3);

            // J is player one's Shot and Keypad1 another player's Shot, each adding one act;
            // releasing J adds none, as only Down acts, and K, a Jump key, adds none.
            Key(KeyCode.J, true);
            Assert.Equal(1, acts);
            Key(KeyCode.J, false);
            Key(KeyCode.Keypad1, true);
            Assert.Equal(2, acts);
            Key(KeyCode.K, true);
            Assert.Equal(2, acts);
        }
    }
}

namespace Game.Tests
{
    public class GlyphTests
    {
        static InputGlyphUI Glyph(int player, System.Action<InputGlyphUI> set)
        {
            // Built inactive so the player and the setter's choice are in place before the
            // component activates and shows its glyph.
            var go = new GameObject("Glyph");
            go.SetActive(false);
            var ui = go.AddComponent<InputGlyphUI>();
            ui.label = go.AddComponent<UnityEngine.UI.Text>();
            ui.playerID = player;
            set(ui);
            go.SetActive(true);
            return ui;
        }

        [Fact]
        public void AGlyphShowsThePlayersKeyThenThePadItUses()
        {
            GameRun.Boot();
            // Asking for player one's input makes sure it exists before the glyphs read it.
            UserInputManager.instance.UserInputForID(1);
            GameRun.Frames(2);
            // Player one's Shot shows J on the keyboard glyph, player two's shows KP1.
            InputGlyphUI shot = Glyph(1, g => g.SetAction(ActionKey.Shot));
            InputGlyphUI shot2 = Glyph(2, g => g.SetAction(ActionKey.Shot));
            Assert.Equal("J", shot.label.text);
            Assert.Equal("KP1", shot2.label.text);
            Assert.Equal("Keyboard", shot.glyph.name);

            int pad = ReInput.ConnectJoystick(new System.Guid("5a1ee1c7-0000-4000-8000-000000000360"), new[] { "Left Stick X", "Left Stick Y" }, new[] { "A", "B", "X", "Y" });
            // Once the pad is player one's and one of its buttons is pressed, FullUpdate switches
            // his glyph to the gamepad one and hides the text label.
            UserInputManager.instance.UserInputForID(1).AddController(ControllerType.Joystick, pad);
            ReInput.SetJoystickElement(pad, 4, 1f);
            GameRun.Frames(1);
            shot.FullUpdate(0);
            Assert.Equal("Gamepad", shot.glyph.name);
            Assert.False(shot.label.enabled);
        }

        [Fact]
        public void DirectionGlyphsReadTheAxesOfTheirCategory()
        {
            GameRun.Boot();
            UserInputManager.instance.UserInputForID(1);
            GameRun.Frames(2);
            // Player one's game up axis shows W; the same direction in the UI category and player
            // two's down show no text label.
            InputGlyphUI game = Glyph(1, g => { g.isAxis = true; g.direction = Directions.Up; });
            InputGlyphUI menu = Glyph(1, g => { g.isAxis = true; g.direction = Directions.Up; g.category = InputMappings.CategoryUI; });
            InputGlyphUI down = Glyph(2, g => { g.isAxis = true; g.direction = Directions.Down; });
            Assert.Equal("W", game.label.text);
            Assert.False(menu.label.enabled);
            Assert.False(down.label.enabled);
        }
    }
}

namespace Game.Tests
{
    public class RemapTests
    {
        /// <summary>
        /// Set by each test, by Open or from the scene, and read by Row and Glyph.
        /// </summary>
        static GameObject menu;

        static UIMappingButton Row(ActionKey action)
        {
            // Axis rows derive from UIMappingButton, so they are skipped; the first matching
            // button row is returned, or null if there is none.
            foreach (UIMappingButton b in menu.GetComponentsInChildren<UIMappingButton>())
                if (!(b is UIMappingAxis) && b.action == action) return b;
            return null;
        }

        static void Open()
        {
            GameRun.Boot();
            UserInputManager.instance.UserInputForID(1);
            GameRun.Frames(2);
            // The controls screen is made from Resources as the menus do, with one frame to set
            // up.
            menu = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Input/ControlsMenu"));
            GameRun.Frames(1);
        }

        /// <summary>Closes the screen as a menu pop does, before the next boot tears everything down.</summary>
        static void Close()
        {
            UnityEngine.Object.Destroy(menu);
            GameRun.Frames(1);
        }

        static void Press(KeyCode key)
        {
            // Down and up on separate frames, so the waiting row sees a full key press.
            ReInput.SetKey(key, true);
            GameRun.Frames(1);
            ReInput.SetKey(key, false);
            GameRun.Frames(1);
        }

        static string Glyph(ActionKey action) { return Row(action).transform.Find("Glyph").GetComponent<UILabel>().text; }

        [Fact]
        public void AControlRemappedByKeyFromThePauseMenuIsPlayedAndKeptForTheNextBoot()
        {
            GameRun.Boot();
            Host.Menu.ChooseMode(GameMode.Single);
            Host.Inputs remap = GameRun.Inputs("Input/remap-inputs.txt");
            // Run takes a count of frames, so subtracting the frame count runs to absolute frame
            // 320, whatever boot and the mode choice used. The screen is then open with 8 rows and
            // Shot on P; by frame 360 it is closed.
            Host.Start.Run(320 - Time.frameCount, remap);
            menu = UnityEngine.Object.FindObjectOfType<InputsControllerForPlayer>().gameObject;
            Assert.Equal(8, menu.GetComponentsInChildren<UIMappingButton>().Length);
            Assert.Equal("P", Glyph(ActionKey.Shot));
            Host.Start.Run(360 - Time.frameCount, remap);
            Assert.Null(UnityEngine.Object.FindObjectOfType<InputsControllerForPlayer>());

            // The next boot reads the remapped key back from the saved prefs, and the player shoots with it.
            GameRun.Reboot();
            UserInput one = UserInputManager.instance.UserInputForID(1);
            ReInput.SetKey(KeyCode.P, true);
            GameRun.Frames(1);
            Assert.True(one.GetButton(ActionKey.Shot));
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheControlsScreenSwitchesThePlayerToThePadAndBackToItsDefaults()
        {
            GameRun.Boot();
            FlowTests.StartSession("Single");
            // The pad is connected before the screen opens, so the screen can offer it.
            ReInput.ConnectJoystick(InputTests.Pad, InputTests.PadAxes, InputTests.PadButtons);
            UITests.OpenFromPause(2);
            var controls = UnityEngine.Object.FindObjectOfType<InputsControllerForPlayer>();
            Assert.Equal("KEYBOARD", controls.controllerTypeLabel.text);

            // Down then right on the type row switches player one to the pad and saves 1 under
            // CTYPE_0.
            UITests.Move(0, 1);
            UITests.Move(1, 0);
            Assert.Equal("GAMEPAD", controls.controllerTypeLabel.text);
            Assert.Equal(1, CustomPlayerPrefs.GetInt("CTYPE_0", -1));
            for (int i = 0; i < 3; i++) UITests.Move(0, -1); // past the rows and the vibration toggle to Restore
            // Restore brings the keyboard back and saves 0.
            GameRun.Press(0, ActionKey.MenuSubmit);
            Assert.Equal("KEYBOARD", controls.controllerTypeLabel.text);
            Assert.Equal(0, CustomPlayerPrefs.GetInt("CTYPE_0", -1));
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void AClashSwapsWithinThePlayerAsksAgainAcrossPlayersAndDefaultsComeBack()
        {
            Open();
            // Giving Jump the key J, which Shot holds, swaps them: Shot takes Jump's K.
            Row(ActionKey.Jump).SendMessage("OnClick");
            Press(KeyCode.J);
            Assert.Equal("J", Glyph(ActionKey.Jump));
            Assert.Equal("K", Glyph(ActionKey.Shot));

            Row(ActionKey.Shot).SendMessage("OnClick");
            // Keypad2 belongs to another player's controls, so Shot keeps K, even 300 frames
            // later.
            Press(KeyCode.Keypad2);
            Assert.Equal("K", Glyph(ActionKey.Shot));
            GameRun.Frames(300);
            Assert.Equal("K", Glyph(ActionKey.Shot));

            // Restore puts the defaults back: Shot on J, Jump on K.
            GameRun.Click("Restore");
            GameRun.Frames(1);
            Assert.Equal("J", Glyph(ActionKey.Shot));
            Assert.Equal("K", Glyph(ActionKey.Jump));
            Close();
        }
    }
}
