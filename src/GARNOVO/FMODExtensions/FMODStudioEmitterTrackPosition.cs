/*
 * The emitter moves its event to the object's position every frame, so the sound follows the
 * object.
 */
using UnityEngine;

namespace GARNOVO.FMODExtensions {

    public class FMODStudioEmitterTrackPosition : FMODStudioEmitter {

        private void Update() {
            if (audioEvent == null) return;
            audioEvent.UpdatePosition();
        }
    }
}
