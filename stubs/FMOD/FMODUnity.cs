// Stand-in for the FMOD Studio Unity integration (FMODUnity): makes instances and buses without banks; nothing is played.
using System.Collections.Generic;
using UnityEngine;

namespace FMODUnity
{
    public class EventRefAttribute : PropertyAttribute
    {
    }

    public enum EmitterGameEvent
    {
        None,
        TriggerEnter,
        TriggerExit,
        CollisionEnter,
        CollisionExit,
    }

    public static class RuntimeManager
    {
        private static readonly Dictionary<string, FMOD.Studio.Bus> buses = new Dictionary<string, FMOD.Studio.Bus>();

        public static FMOD.Studio.System StudioSystem { get; } = new FMOD.Studio.System();
        public static FMOD.System LowlevelSystem { get; } = new FMOD.System();

        /// <summary>
        /// There are no banks, so every path names an event.
        /// </summary>
        public static FMOD.Studio.EventInstance CreateInstance(string path)
        {
            return new FMOD.Studio.EventInstance(path);
        }

        /// <summary>
        /// One bus per path, made on first request.
        /// </summary>
        public static FMOD.Studio.Bus GetBus(string path)
        {
            FMOD.Studio.Bus bus;
            if (!buses.TryGetValue(path, out bus))
            {
                bus = new FMOD.Studio.Bus(path);
                buses[path] = bus;
            }
            return bus;
        }
    }

    public static class RuntimeUtils
    {
        public static FMOD.ATTRIBUTES_3D To3DAttributes(Vector3 position)
        {
            FMOD.ATTRIBUTES_3D attributes = new FMOD.ATTRIBUTES_3D();
            attributes.position = new FMOD.VECTOR { x = position.x, y = position.y, z = position.z };
            return attributes;
        }

        public static FMOD.ATTRIBUTES_3D To3DAttributes(Transform transform)
        {
            return To3DAttributes(transform.position);
        }
    }

    /// <summary>
    /// Plays the event at <see cref="Event"/> from this object's position; one instance, made on
    /// the first Play.
    /// </summary>
    public class StudioEventEmitter : MonoBehaviour
    {
        [EventRef]
        public string Event = "";
        public EmitterGameEvent PlayEvent = EmitterGameEvent.None;
        public EmitterGameEvent StopEvent = EmitterGameEvent.None;
        public FMOD.Studio.EventInstance instance { get; private set; }

        public void Play()
        {
            if (string.IsNullOrEmpty(Event))
            {
                return;
            }
            if (instance == null)
            {
                instance = RuntimeManager.CreateInstance(Event);
            }
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(transform));
            instance.start();
        }

        public void Stop()
        {
            if (instance != null)
            {
                instance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            }
        }
    }
}
