using Narrative;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class NarrativeTests
    {
        [Fact]
        public void AStateMachinePlaysTheNarrativeScriptAndMovesOnAtItsEnd()
        {
            GameRun.Boot("NarrativeStage");
            GameObject andy = GameObject.Find("Andy"), monique = GameObject.Find("Monique");
            GameRun.Until(() => andy.GetComponentInChildren<UILabel>().text == "Test line one.", 100);
            Assert.True(NarrativeProviderHub.instanceAvailable);
            Assert.False(GameObject.Find("Idle").GetComponent<State>().enabled);
            Assert.Equal(0f, InGameTime.timeScale);

            GameRun.Until(() => monique.GetComponentInChildren<UILabel>().text == "Test line two.", 200);
            GameRun.Until(() => GameObject.Find("Done").GetComponent<State>().enabled, 400);
            System.Console.WriteLine("pos " + monique.transform.position + " cam " + Camera.main.transform.position + " rot " + monique.transform.eulerAngles);
            Assert.Equal(andy.transform.position, monique.transform.position);
            Assert.Equal(1f, InGameTime.timeScale);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
