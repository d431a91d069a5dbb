// Stand-in for Rewired (enums and small data types): the names and values the game reads.
using System;

namespace Rewired
{
    public enum ControllerType
    {
        Keyboard = 0,
        Joystick = 2
    }

    public enum ControllerElementType
    {
        Axis = 0,
        Button = 1
    }

    public enum Pole
    {
        Positive = 0,
        Negative = 1
    }

    public enum AxisRange
    {
        Full = 0,
        Positive = 1,
        Negative = 2
    }

    public enum InputActionType
    {
        Axis = 0,
        Button = 1
    }

    public enum ElementAssignmentType
    {
        KeyboardKey = 0,
        Button = 2,
        SplitAxis = 3,
        FullAxis = 4
    }

    /// <summary>An action of the action table; the InputManager's serialized list fills the table.</summary>
    [Serializable]
    public class InputAction
    {
        public int id;
        public string name;
        public string descriptiveName;
        public InputActionType type = InputActionType.Button;
        public int categoryId;
        public bool userAssignable = true;
    }

    public class ControllerStatusChangedEventArgs : EventArgs
    {
        public ControllerType controllerType { get; private set; }
        public int controllerId { get; private set; }

        public ControllerStatusChangedEventArgs(ControllerType controllerType, int controllerId)
        {
            this.controllerType = controllerType;
            this.controllerId = controllerId;
        }
    }
}
