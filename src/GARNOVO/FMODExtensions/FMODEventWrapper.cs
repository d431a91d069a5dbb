/*
 * Wraps one Studio event instance chosen by path in the inspector. Initialize creates the
 * instance, and null-guarded methods then start it, move it, query its pause state or stop it. The
 * finalizer stops and releases the instance, and the most recent Start call decides whether that
 * stop happens. FMODParameterWrapper holds a parameter handle taken from the event and reads or
 * writes its value.
 */
using UnityEngine;

namespace GARNOVO.FMODExtensions {
    [System.Serializable]
    public class FMODEventWrapper {
        [Tooltip("String of the ID of the event")]
        [FMODUnity.EventRefAttribute]
        [SerializeField] protected string audioID;
        public FMOD.Studio.EventInstance audioEvent { get; protected set; }
        protected Transform transform;
        protected bool keepOnDestroy;

        /// <summary>
        /// This overload stores no transform, so UpdatePosition then does nothing and positions
        /// must come from StartAt or UpdatePositionFromVector.
        /// </summary>
        public void Initialize() {
            audioEvent = FMODHelper.InstanceFromEvent(audioID);
        }

        public void Initialize(Transform transform_) {
            audioEvent = FMODHelper.InstanceFromEvent(audioID);
            transform = transform_;
            // Setting the position at creation gives the instance 3D attributes before it is ever
            // started.
            if (audioEvent != null)
                audioEvent.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(transform.position));
        }

        ~FMODEventWrapper() {
            if (audioEvent != null) {
                // Only a sound started without keepAfterDestruction is stopped with fade-out here;
                // others are released as they are.
                if (!keepOnDestroy)
                    audioEvent.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                audioEvent.release();
                audioEvent = null;
            }
        }

        public void UpdatePosition() {
            if (audioEvent == null || transform == null) return;
            audioEvent.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(transform.position));
        }

        public void UpdatePositionFromVector(Vector3 position) {
            if (audioEvent == null) return;
            audioEvent.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(position));
        }

        public void Start(bool keepAfterDestruction = false) {
            if (audioEvent == null) return;
            // Each start overwrites the flag, so only the latest call's choice counts when the
            // wrapper is finalized.
            keepOnDestroy = keepAfterDestruction;
            audioEvent.StartAt(transform);
        }

        public void StartAt(Vector3 position, bool keepAfterDestruction = false) {
            if (audioEvent == null) return;
            keepOnDestroy = keepAfterDestruction;
            audioEvent.StartAt(position);
        }

        public bool IsPaused() {
            if (audioEvent == null) return false;
            bool isPaused;
            audioEvent.getPaused(out isPaused);
            return isPaused;
        }

        public void Stop() {
            if (audioEvent == null) return;
            audioEvent.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        public FMODParameterWrapper GetParameter(string name) {
            // With no instance there is nothing to query, and callers get null instead of a
            // wrapper.
            if (audioEvent == null) return null;
            FMOD.Studio.ParameterInstance par;
            audioEvent.getParameter(name, out par);
            return new FMODParameterWrapper(par);
        }

    }

    public class FMODParameterWrapper {
        public FMOD.Studio.ParameterInstance parameter { get; protected set; }

        public FMODParameterWrapper(FMOD.Studio.ParameterInstance parameter_) {
            this.parameter = parameter_;
        }

        public void SetValue(float value) {
            if (parameter != null) parameter.setValue(value);
        }

        /// <summary>
        /// With no handle, float.MinValue is returned as a sentinel instead of a parameter value.
        /// </summary>
        public float GetValue() {
            if (parameter != null) {
                float result;
                parameter.getValue(out result);
                return result;
            } else return float.MinValue;
        }

    }
}
