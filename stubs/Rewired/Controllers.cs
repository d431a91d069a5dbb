// Stand-in for Rewired (Controller, Keyboard, Joystick): element values are set by the host or a test through ReInput; a joystick keeps its last vibration.
using System;
using System.Collections.Generic;

namespace Rewired
{
    public class Controller
    {
        public int id { get; internal set; }
        public ControllerType type { get; internal set; }
        public bool enabled { get; set; } = true;
        public bool isConnected { get; internal set; } = true;

        /// <summary>Element values by element identifier id (the KeyCode value for keyboard keys).</summary>
        internal readonly Dictionary<int, float> values = new Dictionary<int, float>();
        internal long lastActiveStamp;

        internal float Value(int elementId)
        {
            float v;
            return values.TryGetValue(elementId, out v) ? v : 0f;
        }

        internal void Set(int elementId, float value)
        {
            values[elementId] = value;
            if (value != 0f)
            {
                lastActiveStamp = ++ReInput.activityCounter;
            }
        }
    }

    public class Keyboard : Controller
    {
        internal Keyboard()
        {
            type = ControllerType.Keyboard;
        }
    }

    public class Joystick : Controller
    {
        public Guid hardwareTypeGuid { get; internal set; }
        internal string[] elementNames;
        internal int axisCount;

        internal Joystick(int id, Guid guid, string[] axisNames, string[] buttonNames)
        {
            this.id = id;
            type = ControllerType.Joystick;
            hardwareTypeGuid = guid;
            axisNames = axisNames ?? new string[0];
            buttonNames = buttonNames ?? new string[0];
            axisCount = axisNames.Length;
            elementNames = new string[axisNames.Length + buttonNames.Length];
            axisNames.CopyTo(elementNames, 0);
            buttonNames.CopyTo(elementNames, axisNames.Length);
        }

        internal bool HasElement(int elementId)
        {
            return elementId >= 0 && elementId < elementNames.Length;
        }

        /// <summary>The level and duration of the last SetVibration call, any motor (no motors here: nothing runs them down).</summary>
        public float vibrationLevel { get; private set; }
        public float vibrationDuration { get; private set; }

        public void SetVibration(int motorIndex, float motorLevel, float duration)
        {
            vibrationLevel = motorLevel;
            vibrationDuration = duration;
        }
    }
}
