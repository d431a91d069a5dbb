/*
 * Wraps one Studio bus, looked up by the given string at construction, and provides pause, volume
 * and mute controls over it.
 */
namespace GARNOVO.FMODExtensions {

    public class FMODBusController {

        protected FMOD.Studio.Bus bus;

        public FMODBusController(string busID) {
            bus = FMODUnity.RuntimeManager.GetBus(busID);
        }

        public float volume {
            get {
                float finalVol;
                // The getter returns only the bus's own level volume; the final volume that
                // getVolume also reports is discarded.
                return GetVolume(out finalVol);
            }
            set {
                SetVolume(value);
            }
        }

        public void Pause() {
            bus.setPaused(true);
        }

        public void Play() {
            bus.setPaused(false);
        }

        public void SetVolume(float volume) {
            bus.setVolume(volume);
        }

        public float GetVolume(out float finalVolume) {
            float levelVolume = 0f;
            bus.getVolume(out levelVolume, out finalVolume);
            return levelVolume;
        }

        /// <summary>
        /// The flag is inverted: Mute() mutes and Mute(true) unmutes. The Studio system update then
        /// runs so the change is processed in this call.
        /// </summary>
        public void Mute(bool shouldUnmute = false) {
            bus.setMute(!shouldUnmute);
            FMODUnity.RuntimeManager.StudioSystem.update();
        }

    }
}
