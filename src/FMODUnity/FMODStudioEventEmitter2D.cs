/*
 * Routes 2D trigger and collision callbacks into the base emitter's play and stop logic, so the
 * emitter reacts to 2D physics the same way it reacts to its configured game events.
 */
using UnityEngine;

namespace FMODUnity {
    public class FMODStudioEventEmitter2D : StudioEventEmitter {

        private void OnTriggerEnter2D(Collider2D other) {
            HandleGameEvent2D(EmitterGameEvent.TriggerEnter);
        }

        private void OnTriggerExit2D(Collider2D other) {
            HandleGameEvent2D(EmitterGameEvent.TriggerExit);
        }

        private void OnCollisionEnter2D(Collision2D collision) {
            HandleGameEvent2D(EmitterGameEvent.CollisionEnter);
        }

        private void OnCollisionExit2D(Collision2D collision) {
            HandleGameEvent2D(EmitterGameEvent.CollisionExit);
        }

        /// <summary>
        /// Both checks run in order, so if an event matches both PlayEvent and StopEvent, the sound
        /// starts and is then stopped at once.
        /// </summary>
        private void HandleGameEvent2D(EmitterGameEvent gameEvent) {
            if (PlayEvent == gameEvent) {
                Play();
            }
            if (StopEvent == gameEvent) {
                Stop();
            }
        }

    }
}
