using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LogicTests
    {
        [Fact]
        public void TheKitsTriggerersConditionsAndDecisionsActOnAKeyAClickAButtonAndThePlayerWalkingIn()
        {
            GameRun.Boot("LogicStage");
            Host.Inputs inputs = GameRun.Inputs("Logic/inputs.txt");
            Transform Pin(string holder, string name = "Pin") { return GameObject.Find(holder).transform.Find(name); }
            Transform timer = Pin("Timer"), ringer = Pin("Ringer"), lever = Pin("Lever"), pedal = Pin("Pedal");
            Transform heads = Pin("Lever", "Heads"), tails = Pin("Lever", "Tails"), porch = Pin("Porch", "Light/Pin");
            Animator door = GameObject.Find("Door").GetComponent<Animator>();
            var sign = GameObject.Find("Sign").GetComponent<UnityEngine.UI.Text>();
            Host.Start.Run(4, inputs);
            Assert.NotNull(timer.parent);
            Assert.NotNull(ringer.parent);

            // The bell clicked while the gate is closed drops the ringer's pin; the timer's has dropped on its own.
            Host.Start.Run(10, inputs);
            Assert.Null(ringer.parent);
            Assert.Null(timer.parent);
            Assert.Equal("GATE CLOSED", sign.text);
            Assert.False(door.GetBool(Animator.StringToHash("T_Open")));

            // Key G let go: the gate's condition holds and the decision tree opens the door and turns the sign.
            Host.Start.Run(10, inputs);
            Assert.True(door.GetBool(Animator.StringToHash("T_Open")));
            Assert.Equal("GATE OPEN", sign.text);

            // Use pulls the lever (its pin and one side of a coin toss), Jump presses the pedal, walking in lights the porch.
            Assert.NotNull(lever.parent);
            Host.Start.Run(20, inputs);
            Assert.Null(lever.parent);
            Assert.Equal(1, (heads.parent == null ? 1 : 0) + (tails.parent == null ? 1 : 0));
            Assert.NotNull(pedal.parent);
            Host.Start.Run(10, inputs);
            Assert.Null(pedal.parent);
            Assert.NotNull(porch.parent);
            Host.Start.Run(60, inputs);
            Assert.Null(porch.parent);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void ReEnablingADelayedTriggererRestartsItsDelayAndActsOnce()
        {
            GameRun.Boot("LogicStage");
            var triggerer = GameObject.Find("Delayed").GetComponent<ActionTriggererOnEnable>();
            Transform pin = triggerer.transform.Find("Pin");
            GameRun.Frames(9);
            triggerer.enabled = false;
            triggerer.enabled = true;
            GameRun.Frames(10);     // 0.3 s after the first enable: that wait was dropped
            Assert.NotNull(pin.parent);
            GameRun.Frames(6);
            Assert.Null(pin.parent);
        }
    }
}
