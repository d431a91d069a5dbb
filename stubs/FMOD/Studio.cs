// Stand-in for the FMOD Studio API (FMOD.Studio): event instances and buses keep their state; nothing is played.
using System.Collections.Generic;

namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE,
    }

    public enum PLAYBACK_STATE
    {
        PLAYING,
        STOPPED,
    }

    public class System
    {
        public RESULT update()
        {
            return RESULT.OK;
        }
    }

    /// <summary>
    /// An instance of the event at <see cref="path"/>; started it is PLAYING until stopped.
    /// Parameters are made on first use, in order, so an index names the n-th one used.
    /// </summary>
    public class EventInstance
    {
        public readonly string path;
        public float pitch { get; private set; } = 1f;
        public ATTRIBUTES_3D attributes { get; private set; }
        private PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
        private readonly List<ParameterInstance> parameters = new List<ParameterInstance>();

        internal EventInstance(string path)
        {
            this.path = path;
        }

        public RESULT start()
        {
            state = PLAYBACK_STATE.PLAYING;
            return RESULT.OK;
        }

        /// <summary>
        /// The mode is ignored: the state becomes STOPPED at once, where FMOD lets ALLOWFADEOUT
        /// pass through STOPPING while the event fades out.
        /// </summary>
        public RESULT stop(STOP_MODE mode)
        {
            state = PLAYBACK_STATE.STOPPED;
            return RESULT.OK;
        }

        public RESULT release()
        {
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = this.state;
            return RESULT.OK;
        }

        public RESULT getPaused(out bool paused)
        {
            paused = false;
            return RESULT.OK;
        }

        public RESULT setPitch(float pitch)
        {
            this.pitch = pitch;
            return RESULT.OK;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            this.attributes = attributes;
            return RESULT.OK;
        }

        /// <summary>
        /// An unknown name makes a new parameter here; FMOD returns an error for a name the event
        /// does not define.
        /// </summary>
        public RESULT getParameter(string name, out ParameterInstance instance)
        {
            instance = parameters.Find(p => p.name == name);
            if (instance == null)
            {
                instance = new ParameterInstance(name);
                parameters.Add(instance);
            }
            return RESULT.OK;
        }

        public RESULT setParameterValueByIndex(int index, float value)
        {
            if (index < 0)
            {
                return RESULT.ERR_INVALID_PARAM;
            }
            // An index past the end pads the list with unnamed parameters, where FMOD rejects an
            // index out of range.
            while (parameters.Count <= index)
            {
                parameters.Add(new ParameterInstance(null));
            }
            return parameters[index].setValue(value);
        }
    }

    public class ParameterInstance
    {
        public readonly string name;
        private float value;

        internal ParameterInstance(string name)
        {
            this.name = name;
        }

        public RESULT setValue(float value)
        {
            this.value = value;
            return RESULT.OK;
        }

        public RESULT getValue(out float value)
        {
            value = this.value;
            return RESULT.OK;
        }
    }

    public class Bus
    {
        public readonly string path;
        public bool mute { get; private set; }
        public bool paused { get; private set; }
        private float volume = 1f;

        internal Bus(string path)
        {
            this.path = path;
        }

        public RESULT setVolume(float volume)
        {
            this.volume = volume;
            return RESULT.OK;
        }

        /// <summary>
        /// The final volume is the level set, or silence while muted.
        /// </summary>
        public RESULT getVolume(out float volume, out float finalvolume)
        {
            volume = this.volume;
            finalvolume = mute ? 0f : this.volume;
            return RESULT.OK;
        }

        public RESULT setMute(bool mute)
        {
            this.mute = mute;
            return RESULT.OK;
        }

        public RESULT setPaused(bool paused)
        {
            this.paused = paused;
            return RESULT.OK;
        }
    }
}
