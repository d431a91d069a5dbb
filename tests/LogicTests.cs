using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LogicTests
    {
        [Fact]
        public void TriggerersConditionsAndADecisionTreeActWhenTheirConditionsHold()
        {
            GameRun.Boot("LogicStage");
            Transform pin = GameObject.Find("Pin").transform;
            Animator door = GameObject.Find("Door").GetComponent<Animator>();
            GameRun.Frames(5);
            Assert.NotNull(pin.parent);
            Assert.False(door.GetBool(Animator.StringToHash("T_Open")));

            GameRun.Frames(10);
            Assert.Null(pin.parent);

            GameObject.Find("Gate").GetComponent<ConditionTriggerable>().Trigger();
            GameRun.Frames(1);
            Assert.True(door.GetBool(Animator.StringToHash("T_Open")));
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
