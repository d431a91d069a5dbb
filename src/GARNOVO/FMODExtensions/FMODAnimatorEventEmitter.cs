/*
 * Creates one event instance for each inspector path in Start, and lets callers play or stop those
 * instances by index at this object's position. The instances last as long as the component does.
 * Disabling stops them only when stopOnDisable is set, but destruction always stops and releases
 * them.
 */
using UnityEngine;

namespace GARNOVO.FMODExtensions {
    public class FMODAnimatorEventEmitter : MonoBehaviour {

        [SerializeField] protected bool stopOnDisable = false;
        [SerializeField] protected StringAudio[] audios = new StringAudio[0];
        [SerializeField] protected bool allowFadeOut = true;

        [System.Serializable]
        public struct StringAudio {
            [FMODUnity.EventRefAttribute] public string audio;
        }

        protected FMOD.Studio.EventInstance[] audioEvents = new FMOD.Studio.EventInstance[0];

        private void Start() {
            // The instance array stays aligned with audios by index; an entry with an empty path
            // gives a null slot that the play and stop methods skip.
            audioEvents = new FMOD.Studio.EventInstance[audios.Length];
            for (int i = 0; i < audios.Length; i++) {
                audioEvents[i] = FMODHelper.InstanceFromEvent(audios[i].audio);
            }
        }

        private void OnDisable() {
            if (!stopOnDisable) return;
            StopAllEvents();
        }

        private void OnDestroy() {
            for (int i = 0; i < audioEvents.Length; i++) {
                FMOD.Studio.EventInstance eve = audioEvents[i];
                if (eve != null) {
                    eve.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                    eve.release();
                }
            }
        }

        public void StopAllEvents() {
            for (int i = 0; i < audioEvents.Length; i++) {
                FMOD.Studio.EventInstance eve = audioEvents[i];
                if (eve != null) {
                    eve.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                }
            }
        }

        public void PlayFMODEvent(int i = 0) {
            // An index past the end is ignored instead of throwing; for example, PlayFMODEvent(3)
            // with two events does nothing.
            if (audioEvents.Length <= i) return;
            FMOD.Studio.EventInstance e = audioEvents[i];
            if (e == null) return;
            e.StartAt(transform.position);
        }

        public void StopFMODEvent(int i = 0) {
            if (audioEvents.Length <= i) return;
            FMOD.Studio.EventInstance e = audioEvents[i];
            if (e == null) return;
            // With fade-out allowed, the event fades out as authored; otherwise it is cut off at
            // once.
            if (allowFadeOut)
                e.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            else
                e.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        }
    }
}
