// Stand-in for EZ Camera Shake (EZCameraShake, the project's modified copy): a shake fades in, is held if asked, fades out, and gives a smooth noise offset.
using UnityEngine;

namespace EZCameraShake
{
    public class CameraShakeInstance
    {
        public float Magnitude;
        public float Roughness;
        public float ScaleMagnitude = 1f;
        public Vector3 PositionInfluence;
        public Vector3 RotationInfluence;
        public float fadeInDuration;
        public float fadeOutDuration;

        private CameraShakeState state;
        private bool sustain;
        private float fade;
        private float tick;

        /// <summary>A new shake is a one-shot: it fades in, then straight out.</summary>
        public CameraShakeInstance(float magnitude, float roughness)
        {
            Magnitude = magnitude;
            Roughness = roughness;
            Reset(Random.Range(-100f, 100f));
        }

        public CameraShakeState CurrentState
        {
            get { return state; }
        }

        /// <summary>Restarts the shake as a one-shot from zero strength, its noise at <paramref name="noiseTime"/>.</summary>
        public void Reset(float noiseTime)
        {
            tick = noiseTime;
            fade = 0f;
            sustain = false;
            state = CameraShakeState.FadingIn;
        }

        /// <summary>Fades in from the current strength and holds until the shake is stopped.</summary>
        public void StartFadeIn(float fadeInTime)
        {
            fadeInDuration = fadeInTime;
            sustain = true;
            state = CameraShakeState.FadingIn;
        }

        public Vector3 UpdateShake(float deltaTime)
        {
            if (state == CameraShakeState.FadingIn)
            {
                fade = fadeInDuration > 0f ? fade + deltaTime / fadeInDuration : 1f;
                if (fade >= 1f)
                {
                    fade = 1f;
                    state = sustain ? CameraShakeState.Sustained : CameraShakeState.FadingOut;
                }
            }
            else if (state == CameraShakeState.FadingOut)
            {
                fade = fadeOutDuration > 0f ? fade - deltaTime / fadeOutDuration : 0f;
                if (fade <= 0f)
                {
                    fade = 0f;
                    state = CameraShakeState.Inactive;
                }
            }
            tick += deltaTime * Roughness;
            return new Vector3(Noise(tick), Noise(tick + 37.1f), Noise(tick + 71.3f)) * (Magnitude * ScaleMagnitude * fade);
        }

        /// <summary>Smooth noise in -1..1 from sines of unrelated frequencies.</summary>
        private static float Noise(float t)
        {
            return (Mathf.Sin(t * 1.7f) + Mathf.Sin(t * 3.1f + 1.3f)) * 0.5f;
        }
    }
}
