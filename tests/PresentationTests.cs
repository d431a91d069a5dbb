/*
 * Drives booted test scenes frame by frame and checks the presentation helpers only through what
 * they leave behind: label text, animator parameters, audio pitch, mirrored text, shifted mesh
 * vertices and FMOD event state. Each test boots its scene through GameRun, steps frames or
 * presses actions, reads components found by object name, and finally expects EngineLoop to have
 * recorded no exceptions. The crate test reads a private FMOD wrapper by reflection, because the
 * component does not expose it.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The animation, text and audio helpers each do their part.</summary>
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
            // Listeners are attached after boot, so they count only words revealed from here on;
            // the first word is already on the label.
            typewriter.wordShownEvent.AddListener(() => shown++);
            typewriter.finishEvent.AddListener(() => finished++);
            Assert.Equal("blood ", label.text);
            // Six frames reveal exactly one more word, with its trailing space.
            GameRun.Frames(6);
            Assert.Equal("blood on ", label.text);
            GameRun.Until(() => !typewriter.enabled, 50);
            Assert.Equal("blood on the walls", label.text);
            // Only "on", "the" and "walls" are revealed after the listeners are attached, hence
            // three; the finish event fires once, and the effect then disables itself.
            Assert.Equal(3, shown);
            Assert.Equal(1, finished);

            Animator idle = root.GetComponent<Animator>();
            float first = idle.GetFloat(HashedParameters.F_RANDOM);
            GameRun.Frames(30);
            // The idle animator's random float is expected to have changed within 30 frames.
            Assert.NotEqual(first, idle.GetFloat(HashedParameters.F_RANDOM));

            Transform tile = root.transform.Find("Tile");
            // Worked: round(1*3 + 1*2) = 5, 5 % 4 = 1, (1 + 1) / 4 = 0.5.
            Assert.Equal(0.5f, tile.GetComponent<Animator>().GetFloat(HashedParameters.F_RANDOM)); // (1 + round(1*3 + 1*2) % 4) / 4
            // The assertion expects no PositionBasedAnimator left on the tile once its value is
            // set.
            Assert.Null(tile.GetComponent<PositionBasedAnimator>());

            AnimatorStreak dust = root.transform.Find("Dust").GetComponent<AnimatorStreak>();
            AnimatorStreak ended = null;
            // The callback receives the streak itself, which is why the test checks identity with
            // Assert.Same.
            dust.Play(new Vector3(3f, 0f, 0f), s => ended = s);
            Assert.True(dust.gameObject.activeSelf);
            Assert.True(dust.animator.GetBool(HashedParameters.TR_GENERIC));
            GameRun.Until(() => ended != null, 50); // the clip's end event
            Assert.Same(dust, ended);

            // Use clicked: the cue plays the chime at a random pitch.
            AudioSource audio = root.GetComponent<AudioSource>();
            // The pitch starts at 1, and the cue must move it within ±0.15 of that.
            Assert.Equal(1f, audio.pitch);
            GameRun.Press(0, ActionKey.Use);
            Assert.InRange(audio.pitch, 0.85f, 1.15f);
            Assert.NotEqual(1f, audio.pitch);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheTextHelpersCopyMirrorAndShake()
        {
            GameRun.Boot("Presentation");
            Transform root = GameObject.Find("Presentation").transform;
            var title = root.Find("Title").GetComponent<TextMeshProUGUIReplicator>();
            var shadow = root.Find("Title/Shadow").GetComponent<TMPro.TextMeshProUGUI>();
            var caption = root.Find("Caption").GetComponent<TMPro.TextMeshProUGUI>();
            Assert.Equal("WAVE 1", caption.text); // mimicked in the first LateUpdate
            UnityEngine.UI.Text copy = root.Find("Score/Copy").GetComponent<UnityEngine.UI.Text>();
            Assert.Equal("", copy.text);
            GameRun.Press(0, ActionKey.Use); // the cue: the title's next text and the score's copy
            // The shadow's font size is checked with no frame step, so the replicator must copy
            // the size as soon as it is set.
            title.fontSize = 50f;
            Assert.Equal("WAVE 2", shadow.text);
            Assert.Equal(50f, shadow.fontSize);
            Assert.Equal("WAVE 1", caption.text); // followed again only once re-enabled
            MimicText mimic = caption.GetComponent<MimicText>();
            // Toggling the component off and on, then stepping one frame, makes MimicText copy the
            // title's current text and size again.
            mimic.enabled = false;
            mimic.enabled = true;
            GameRun.Frames(1);
            Assert.Equal("WAVE 2", caption.text);
            Assert.Equal(50f, caption.fontSize);

            Transform score = root.Find("Score");
            Assert.Equal(("120", 20, Color.red), (copy.text, copy.fontSize, copy.color));

            var letter = new System.Collections.Generic.List<UnityEngine.UI.UIVertex>();
            for (int i = 0; i < 6; i++)
            {
                // Six vertices form the two triangles of one quad, which counts as a single
                // letter.
                letter.Add(new UnityEngine.UI.UIVertex { position = new Vector3(i, 0f, 0f) });
            }
            var mesh = new UnityEngine.UI.VertexHelper();
            mesh.AddUIVertexTriangleStream(letter);
            score.GetComponent<UnityEngine.UI.ShakeLettersEffect>().ModifyMesh(mesh);
            mesh.GetUIVertexStream(letter);
            float dy = letter[0].position.y;
            Assert.NotEqual(0f, dy);
            // All six vertices share one y offset within ±2, and x and z stay unchanged.
            Assert.InRange(dy, -2f, 2f); // amount 2, along y only
            for (int i = 0; i < 6; i++)
            {
                Assert.Equal(new Vector3(i, dy, 0f), letter[i].position); // the letter's vertices move together
            }
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void AFallingCrateSoundsItsSpeedAndItsLanding()
        {
            GameRun.Boot("Arena");
            GameObject crate = GameObject.Find("Crate");
            Rigidbody2D body = crate.GetComponent<Rigidbody2D>();
            // audioEvent is a private instance field, so it is read through reflection.
            var slide = (GARNOVO.FMODExtensions.FMODEventWrapper)typeof(PlaySoundWithSpeed)
                .GetField("audioEvent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(crate.GetComponent<PlaySoundWithSpeed>());
            FMOD.Studio.PLAYBACK_STATE state;
            slide.audioEvent.getPlaybackState(out state);
            Assert.Equal(FMOD.Studio.PLAYBACK_STATE.PLAYING, state);
            var land = crate.GetComponent<FMODUnity.FMODStudioEventEmitter2D>();

            GameRun.Until(() => body.velocity.magnitude > 3f, 100);
            // One more frame lets the component write the speed parameter for the velocity read
            // next.
            GameRun.Frames(1);
            float speed = body.velocity.magnitude;
            // Worked: at 3.4 m/s, (3.4 - 1) / 4 = 0.6, compared to 2 decimals.
            Assert.Equal((speed - 1f) / 4f, slide.GetParameter("Speed").GetValue(), 2); // 1 to 5 m/s maps onto 0 to 1
            Assert.Null(land.instance);

            GameRun.Until(() => land.instance != null, 200);
            land.instance.getPlaybackState(out state);
            Assert.Equal(FMOD.Studio.PLAYBACK_STATE.PLAYING, state);
            Assert.Equal("event:/Arena/CrateLand", land.instance.path);
            GameRun.Frames(5);
            // At rest the speed is 0, so (0 - 1) / 4 = -0.25.
            Assert.Equal(-0.25f, slide.GetParameter("Speed").GetValue(), 3); // at rest, below the range's start
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
