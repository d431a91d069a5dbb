/*
 * Tests that boot a level, step the engine with GameRun, and check the main camera's framing,
 * limits, shake, focus easing, letterbox, child rig cameras and player following. All but the last
 * test start from BootArena, which fixes the Arena limits and runs one frame before anything is
 * read. Most tests end by asserting that EngineLoop.exceptions stayed empty over every frame they
 * ran.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The main camera frames the players within the level's limits, shakes on a landing and settles,
    /// eases to a focus and back, letterboxes and drags the parallax layers.</summary>
    public class CameraTests
    {
        /// <summary>
        /// Sets the Arena limits to x -20..20 and y -4..12, runs one frame so the camera applies
        /// them, and returns the framed main camera.
        /// </summary>
        static Camera BootArena()
        {
            GameRun.Boot("Arena");
            // As a level's decorator does once it knows its bounds.
            AdaptativeOrthographicCamera.instance.OverrideLimits(new Vector3(-20f, -4f), new Vector3(20f, 12f), false);
            GameRun.Frames(1);
            return Camera.main;
        }

        [Fact]
        public void TheCameraFramesThePlayersShakesOnALandingAndSettles()
        {
            Camera camera = BootArena();
            // The bottom limit -4 plus the half-height 5.625 gives the centre y of 1.625.
            Vector3 framed = new Vector3(2f, 1.625f, -10f); // the players' centre, raised so the view stays above y -4
            Assert.Equal(5.625f, camera.orthographicSize, 3);
            Assert.True(Vector3.Distance(framed, camera.transform.position) < 0.001f);

            float furthest = 0f;
            // The shake swings back and forth, so the test keeps the largest distance over 70
            // frames rather than a single sample.
            for (int i = 0; i < 70; i++)
            {
                GameRun.Frames(1);
                furthest = Mathf.Max(furthest, Vector3.Distance(framed, camera.transform.position));
            }
            Assert.True(furthest > 0.05f, "the crate's landing shook the camera by " + furthest);
            // Another 100 frames give the shake time to die out before the settled position is
            // checked.
            GameRun.Frames(100);
            Assert.True(Vector3.Distance(framed, camera.transform.position) < 0.01f);
            Transform background = GameObject.Find("Background").transform;
            // Half of the camera's (2, 1.625) gives (1, 0.8125).
            Assert.True(Vector3.Distance(new Vector3(1f, 0.8125f, 0.5f), background.position) < 0.01f, "half the camera's travel at z 0.5");
            // Any exception thrown during the frames above fails the test here.
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void AFocusEasesToTheTargetWithinTheLimitsAndBack()
        {
            Camera camera = BootArena();
            Vector3 framed = camera.transform.position;
            bool reached = false;
            // The half-width is 5.625 × 16/9 = 10, so the right limit 20 holds the centre at x 10
            // or less, short of the target at 30.
            FocusCamera focus = FocusCamera.FocusCameraOn(new Vector3(30f, 0f, 0f), null, 10f);
            focus.reachedListeners += f => reached = true;
            GameRun.Frames(1);
            // While the focus runs, the framing component is off, so the two do not move the
            // camera at the same time.
            Assert.False(AdaptativeOrthographicCamera.instance.enabled);
            Assert.True(camera.transform.position.x > framed.x && camera.transform.position.x < 10f);

            // Waits up to 300 frames for the reached callback.
            GameRun.Until(() => reached, 300);
            GameRun.Frames(1);
            Assert.True(Vector3.Distance(new Vector3(10f, 1.625f, -10f), camera.transform.position) < 0.01f, "the right limit stops the view at x 10");
            // Unity's overloaded == reports a destroyed object as null, so this checks that the
            // focus object was removed.
            Assert.True(focus == null, "the temporary focus holder goes once reached");

            GameObject holder = new GameObject("Holder");
            FocusCamera back = FocusCamera.FocusCameraOn(new Vector3(-3f, 2f, 0f), holder, -1f);
            GameRun.Frames(1);
            // After a single frame the camera already sits at the target x.
            Assert.Equal(-3f, camera.transform.position.x, 3);
            back.GoBackToStart();
            // The focus turns itself off once it is back at the start.
            GameRun.Until(() => !back.enabled, 300);
            Assert.True(AdaptativeOrthographicCamera.instance.enabled, "going back to the start hands the camera back");
            GameRun.Frames(100);
            Assert.True(Vector3.Distance(framed, camera.transform.position) < 0.01f);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void FramingKeepsWithinTheSizeLimitsAndCentresOnNarrowLimits()
        {
            Camera camera = BootArena();
            GameObject.Find("PlayerTwo").transform.position = new Vector3(60f, 1f, 0f);
            // The limits span 20 by 8 units, centred on the origin. Player two at x 60 would need
            // a wider view, so the size stops at 10 and the view is centred on the limits.
            AdaptativeOrthographicCamera.instance.OverrideLimits(new Vector3(-10f, -4f), new Vector3(10f, 4f), false);
            GameRun.Frames(1);
            Assert.Equal(10f, camera.orthographicSize, 3);
            Assert.Equal(0f, camera.transform.position.x, 3);
            Assert.Equal(0f, camera.transform.position.y, 3);

            // With these limits the view is no longer held at the centre and moves towards the
            // players.
            AdaptativeOrthographicCamera.instance.OverrideLimits(Vector3.zero, Vector3.zero, false);
            GameRun.Frames(1);
            Assert.Equal(27f, camera.transform.position.x, 3);
        }

        [Fact]
        public void TheShakeScalePrefSilencesShakesAndStoppingPutsTheCameraBack()
        {
            Camera camera = BootArena();
            Shake.SetScreenShakeScale(0f);
            Shake shake = camera.GetComponent<Shake>();
            shake.enabled = false;
            shake.enabled = true;
            Vector3 framed = camera.transform.position;
            // This count lets the check after stopping show that the shake left no extra
            // transforms behind.
            int objects = Object.FindObjectsOfType<Transform>().Length;
            Shake.ScreenExplosionShake(2f);
            GameRun.Frames(10);
            Assert.Equal(0f, Vector3.Distance(framed, camera.transform.position), 3);
            // While the shake is enabled, the camera is parented under another transform.
            Assert.NotNull(camera.transform.parent);

            shake.enabled = false;
            GameRun.Frames(2);
            Assert.Null(camera.transform.parent);
            Assert.Equal(objects, Object.FindObjectsOfType<Transform>().Length);

            Shake.SetScreenShakeScale(1f);
            Assert.Equal(1f, shake.shakeScale);
        }

        [Fact]
        public void TheLetterBoxKeepsSixteenByNine()
        {
            BootArena();
            // At 1440×1080 (4:3), a 16:9 view fills (4/3)/(16/9) = 0.75 of the height, leaving
            // 0.125 for each bar.
            Screen.SetResolution(1440, 1080, true, 60);
            try
            {
                // Booting again makes the camera set up under the new resolution.
                Host.Start.Boot("Arena");
                GameRun.Frames(2);
                Camera camera = Camera.main;
                Assert.Equal(0.125f, camera.rect.y, 4);
                Assert.Equal(0.75f, camera.rect.height, 4);
            }
            finally
            {
                // Puts back the 16:9 screen that the other tests' numbers assume.
                Screen.SetResolution(1920, 1080, true, 60);
            }
        }

        [Fact]
        public void TheRigsCamerasFollowTheFramingIntoTheirTextureAndTheBackgroundDims()
        {
            Camera camera = BootArena();
            Camera perspective = camera.transform.Find("Perspective").GetComponent<Camera>();
            Camera pixels = camera.transform.Find("Pixels").GetComponent<Camera>();
            Assert.Equal(3f * 5.625f, perspective.fieldOfView, 3); // (30/10 + 15/5) / 2 degrees a unit of size
            Assert.Equal(5.625f, pixels.orthographicSize, 3);
            Assert.True(pixels.enabled);
            Assert.Equal((320, 180), (pixels.targetTexture.width, pixels.targetTexture.height)); // 16:9 screen
            Assert.Null(pixels.GetComponent<RenderTextureAspectRatio>());
            Color start = new Color(0.19f, 0.3f, 0.47f, 0f);
            // The background colour sits halfway between the start colour and black.
            Assert.Equal(Color.Lerp(start, Color.black, 0.5f), camera.backgroundColor);

            GameObject.Find("PlayerTwo").transform.position = new Vector3(15f, 1f, 0f);
            GameRun.Frames(1);
            Assert.True(camera.orthographicSize > 5.7f, "zooms out for the player further away");
            // The pixel camera copies the main camera's size after the zoom.
            Assert.Equal(camera.orthographicSize, pixels.orthographicSize);
            Assert.Equal(3f * camera.orthographicSize, perspective.fieldOfView, 3);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheCameraFollowsTheCharacterWhoWalksAway()
        {
            GameRun.Boot("DamageArena");
            // Plays 199 frames of recorded input in the DamageArena level.
            Host.Start.Run(199, GameRun.Inputs("Damage/camera-inputs.txt"));
            float x = PlayerActionManager.GetPlayerForID(1).transform.position.x;
            Assert.True(x < -9f, "walked to x " + x);
            // The camera's x stays within one unit of the player who walked away.
            Assert.InRange(Camera.main.transform.position.x, x - 1f, x + 1f);
        }
    }
}
