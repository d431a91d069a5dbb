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
    }
}
