/*
 * Boots two narrative stages and advances the engine with GameRun.Until until each scripted line
 * shows on a label. GameRun.Until waits, up to the given frame count, for a condition to hold.
 * Between the waits the tests check the provider hub, which state of the stage's state machine is
 * enabled, and the in-game time scale. Each test ends by checking that the engine loop caught no
 * exceptions.
 */
using System.Linq;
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
            // While the script plays, the Idle state is off and in-game time is stopped at a scale
            // of 0. Once the Done state is on, the scale is expected back at 1.
            Assert.False(GameObject.Find("Idle").GetComponent<State>().enabled);
            Assert.Equal(0f, InGameTime.timeScale);

            GameRun.Until(() => monique.GetComponentInChildren<UILabel>().text == "Test line two.", 200);
            GameRun.Until(() => GameObject.Find("Done").GetComponent<State>().enabled, 400);
            // By the script's end the two characters stand at the same position.
            Assert.Equal(andy.transform.position, monique.transform.position);
            Assert.Equal(1f, InGameTime.timeScale);
            Assert.Empty(EngineLoop.exceptions);
        }

        /// <summary>NarrativeUIStage: the box director plays its script through the UI provider, whose own avatars of
        /// Andy and Monique speak in the box; at its end the overhead director plays Monique's line through the world-UI
        /// provider, over the head of the Monique standing in the stage.</summary>
        [Fact]
        public void TheDialogueBoxPlaysItsLinesOnTheUIStackThenALineIsSaidOverAHead()
        {
            GameRun.Boot("NarrativeUIStage");
            UILabel overhead = GameObject.Find("Monique").GetComponentInChildren<UILabel>();
            GameRun.Until(() => UIStack.instance.currentUI != null, 30);
            Transform box = UIStack.instance.currentUI.transform;
            // The UI provider registered with the hub is the very component on the box at the top
            // of the UI stack.
            Assert.Same(NarrativeProviderHub.GetProvider(NarrativeProviderType.UI), box.GetComponent<InGameUINarrativeProvider>());
            GameRun.Until(() => box.Find("Andy/Text").GetComponent<UILabel>().text == "Box line.", 30);
            GameRun.Until(() => box.Find("Monique/Text").GetComponent<UILabel>().text == "Box reply.", 200);
            // The overhead label on the stage's own Monique stays empty while the box speaks.
            Assert.Equal("", overhead.text);

            GameRun.Until(() => overhead.text == "Overhead line.", 200);
            var world = (InGameUINarrativeProvider)NarrativeProviderHub.GetProvider(NarrativeProviderType.WorldUI);
            // The world-UI provider hangs under the hub's transform, not under the UI stack.
            Assert.Same(NarrativeProviderHub.instance.transform, world.transform.parent);
            // Once the overhead line plays, the box's Monique label has been cleared.
            Assert.Equal("", box.Find("Monique/Text").GetComponent<UILabel>().text);
            GameRun.Until(() => world.HasEnded(), 200);
            // After the world provider ends, its overhead label is cleared too.
            Assert.Equal("", overhead.text);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
