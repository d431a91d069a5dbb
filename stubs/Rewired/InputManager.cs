// Stand-in for Rewired (InputManager): the component whose serialized lists define players, actions and default bindings; starting it makes ReInput ready.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public class InputManager : MonoBehaviour
    {
        /// <summary>A default binding of an action to a key or joystick element, in the map of its category and layout.</summary>
        [Serializable]
        public class Binding
        {
            public int playerId = -1;
            public ControllerType controllerType;
            public int categoryId;
            public int layoutId;
            public string action;
            public KeyCode keyCode;
            public int elementIdentifierId;
            public string elementIdentifierName;
            public ControllerElementType elementType = ControllerElementType.Button;
            public Pole axisContribution;
            public AxisRange axisRange;
        }

        [Tooltip("Players 0..playerCount-1; the system player is added")]
        public int playerCount = 4;
        public int[] keyboardPlayerIds = new int[0];
        public List<InputAction> actions = new List<InputAction>();
        [Tooltip("playerId -1 binds for every player; keyboard bindings use keyCode, joystick ones the element id")]
        public List<Binding> bindings = new List<Binding>();

        void Awake()
        {
            if (ReInput.isReady)
            {
                Destroy(gameObject);
                return;
            }
            DontDestroyOnLoad(gameObject);
            ReInput.Initialize(this);
        }

        void OnDestroy()
        {
            ReInput.Shutdown(this);
        }
    }
}
