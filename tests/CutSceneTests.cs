/*
 * Tests for cut-scene scripts and floating messages, both read through Shown(). Shown() collects
 * the Text of every ContextualMessage whose object is active in the hierarchy.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class CutSceneTests
    {
        static string[] Shown()
        {
            // FindObjectsOfType skips inactive objects, and the activeInHierarchy filter also
            // drops messages under an inactive parent. Messages returned to a pool therefore don't
            // count.
            return Object.FindObjectsOfType<ContextualMessage>().Where(m => m.gameObject.activeInHierarchy)
                .Select(m => m.GetComponentInChildren<Text>().text).ToArray();
        }

        [Fact]
        public void ACutSceneScriptPlaysItsTalkMuteLookAndGoToLinesToTheEnd()
        {
            GameRun.Boot("CutSceneStage");
            bool ended = false;
            Object.FindObjectOfType<CutSceneManager>().endListeners += () => ended = true;
            // The voice-over must appear within 30 frames and the first spoken line within 150
            // more. Then the script must raise endListeners.
            GameRun.Until(() => Shown().Contains("Test voice over."), 30);
            GameRun.Until(() => Shown().Contains("Test line one."), 150);
            // NPC_A's line gives no colour, so its text keeps the speech prefab's own: it can be read.
            Text line = Object.FindObjectsOfType<ContextualMessage>().Select(m => m.GetComponentInChildren<Text>()).Single(t => t.text == "Test line one.");
            Assert.NotEqual(0f, line.color.a);
            GameRun.Until(() => ended, 150);

            // After the script ends, both NPCs face y = 180 degrees and NpcB's mute animator flag
            // is cleared. No message is left showing.
            Assert.Equal(180f, GameObject.Find("NpcB").transform.eulerAngles.y, 3);
            Assert.Equal(180f, GameObject.Find("NpcA").transform.eulerAngles.y, 3);
            Assert.False(GameObject.Find("NpcB").GetComponent<Animator>().GetBool(CS_Mute.hashed_B_Mute));
            Assert.Empty(Shown());
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void FloatingMessagesShowTheirKindAndGoBackToTheirOwnPool()
        {
            GameRun.Boot("MessagesStage");
            object target = new object();
            // Two damage messages for the same target object merge into one showing "8" (5 + 3).
            // The zero-damage hit on another object shows nothing, since only three texts are
            // expected.
            ContextualMessageSystem.ShowDamageMessage(target, 5, Vector3.zero, TeamID.BadBoys);
            ContextualMessageSystem.ShowDamageMessage(target, 3, Vector3.zero, TeamID.BadBoys);
            ContextualMessageSystem.ShowDamageMessage(new object(), 0, Vector3.zero, TeamID.BadBoys);
            ContextualMessageSystem.ShowExperienceMessage(20, Vector3.zero, 0.5f);
            ContextualMessageSystem.ShowMessage("Test note", Vector3.one, 0.5f);
            Assert.Equal(new[] { "+20", "8", "Test note" }, Shown().OrderBy(s => s).ToArray());
            ContextualMessage note = Object.FindObjectsOfType<ContextualMessage>().Single(m => m.GetComponentInChildren<Text>().text == "Test note");

            GameRun.Frames(60);
            Assert.Empty(Shown());
            ContextualMessageSystem.ShowMessage("Test again", Vector3.one, 0.5f);
            // After 60 frames everything is hidden. The next message reuses the very same object
            // as the earlier note, so it came from that message kind's pool. Single also shows
            // that no other message is active.
            Assert.Same(note, Object.FindObjectsOfType<ContextualMessage>().Single());
        }
    }
}
