using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>J53: the animation, text and audio helpers each do their part.</summary>
    public class PresentationTests
    {
        [Fact]
        public void TheHelpersTypeAnimateStreakAndPlay()
        {
            GameRun.Boot("Presentation");
            GameObject root = GameObject.Find("Presentation");
            UILabel label = root.GetComponent<UILabel>();
            int shown = 0, finished = 0;
            TypewriterWordEffect typewriter = root.GetComponent<TypewriterWordEffect>();
            typewriter.wordShownEvent.AddListener(() => shown++);
            typewriter.finishEvent.AddListener(() => finished++);
            Assert.Equal("blood ", label.text);
            GameRun.Frames(6);
            Assert.Equal("blood on ", label.text);
            GameRun.Until(() => !typewriter.enabled, 50);
            Assert.Equal("blood on the walls", label.text);
            Assert.Equal(3, shown);
            Assert.Equal(1, finished);

            Animator idle = root.GetComponent<Animator>();
            float first = idle.GetFloat(HashedParameters.F_RANDOM);
            GameRun.Frames(30);
            Assert.NotEqual(first, idle.GetFloat(HashedParameters.F_RANDOM));

            Transform tile = root.transform.Find("Tile");
            Assert.Equal(0.5f, tile.GetComponent<Animator>().GetFloat(HashedParameters.F_RANDOM)); // (1 + round(1*3 + 1*2) % 4) / 4
            Assert.Null(tile.GetComponent<PositionBasedAnimator>());

            AnimatorStreak dust = root.transform.Find("Dust").GetComponent<AnimatorStreak>();
            AnimatorStreak ended = null;
            dust.Play(new Vector3(3f, 0f, 0f), s => ended = s);
            Assert.True(dust.gameObject.activeSelf);
            Assert.True(dust.animator.GetBool(HashedParameters.TR_GENERIC));
            dust.AnimationFinished(); // the clip's end event
            Assert.Same(dust, ended);

            AudioSource audio = root.GetComponent<AudioSource>();
            root.GetComponent<AudioSourcePlayer>().PlayClip(new AudioClip());
            Assert.InRange(audio.pitch, 0.85f, 1.15f);
            Assert.NotEqual(1f, audio.pitch);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
