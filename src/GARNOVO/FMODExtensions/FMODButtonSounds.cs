/*
 * Plays a select sound and a click sound for an element. Both sounds are created in Awake at the
 * element's position, and they fire from the OnSelect and OnClick messages.
 */
using UnityEngine;

namespace GARNOVO.FMODExtensions {
    public class FMODButtonSounds : MonoBehaviour {
        [SerializeField] protected FMODEventWrapper clickEvent;
        [SerializeField] protected FMODEventWrapper selectEvent;

        private void Awake() {
            selectEvent.Initialize(transform);
            clickEvent.Initialize(transform);
        }

        private void OnSelect(bool selected) {
            // Only a selection (true) plays the sound; losing selection is silent.
            if (selected && selectEvent != null) selectEvent.Start();
        }

        private void OnClick() {
            if (clickEvent != null) clickEvent.Start();
        }
    }
}
