/*
 * Creates event instances from a path and starts them at a position, setting the 3D attributes
 * before each start so the sound begins at that spot.
 */
using UnityEngine;

namespace GARNOVO.FMODExtensions {
    public static class FMODHelper {
        public static FMOD.Studio.EventInstance InstanceFromEvent(string audioEvent) {
            // A null or empty path gives null instead of an instance; the wrappers and emitters
            // here test for null before using one.
            if (string.IsNullOrEmpty(audioEvent)) return null;
            var result = FMODUnity.RuntimeManager.CreateInstance(audioEvent);
            return result;
        }
    }

    public static class FMODEventInstanceExtensions {

        public static void StartAt(this FMOD.Studio.EventInstance audioEvent, GameObject gameObject) {
            if (gameObject != null) {
                audioEvent.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject.transform));
                audioEvent.start();
            } else {
                // A missing GameObject starts the event at the world origin.
                audioEvent.StartAt(Vector3.zero);
            }
        }

        public static void StartAt(this FMOD.Studio.EventInstance audioEvent, Transform transform) {
            audioEvent.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(transform));
            audioEvent.start();
        }

        public static void StartAt(this FMOD.Studio.EventInstance audioEvent, Vector3 position) {
            audioEvent.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(position));
            audioEvent.start();
        }
    }
}
