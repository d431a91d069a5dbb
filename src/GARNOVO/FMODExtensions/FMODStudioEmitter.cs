/*
 * Ties one wrapped event to the component's lifecycle. The instance is created in Awake, started
 * at the current position on every enable, and stopped with fade-out on every disable, so toggling
 * the object restarts the sound.
 */
using UnityEngine;

namespace GARNOVO.FMODExtensions {
    public class FMODStudioEmitter : MonoBehaviour {
        [SerializeField] protected FMODEventWrapper audioEvent;

        private void Awake() {
            audioEvent.Initialize(transform);
        }

        private void OnEnable() {
            audioEvent.UpdatePosition();
            audioEvent.Start();
        }

        /// <summary>
        /// Start runs after the first OnEnable, so the position is refreshed again before the first
        /// frame.
        /// </summary>
        private void Start() {
            audioEvent.UpdatePosition();
        }

        public void Play() {
            audioEvent.Start();
        }

        public void Stop() {
            audioEvent.Stop();
        }

        private void OnDisable() {
            Stop();
        }
    }
}
