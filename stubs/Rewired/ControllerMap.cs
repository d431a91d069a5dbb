// Stand-in for Rewired (ControllerMap, ActionElementMap, ElementAssignment): bindings kept as data that remapping edits.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public class ControllerMap
    {
        public ControllerType controllerType { get; private set; }
        public int controllerId { get; private set; }
        public int categoryId { get; private set; }
        public int layoutId { get; private set; }
        public bool enabled { get; set; } = true;

        internal readonly int playerId;
        internal List<ActionElementMap> entries = new List<ActionElementMap>();

        internal ControllerMap(int playerId, ControllerType controllerType, int controllerId, int categoryId, int layoutId)
        {
            this.playerId = playerId;
            this.controllerType = controllerType;
            this.controllerId = controllerId;
            this.categoryId = categoryId;
            this.layoutId = layoutId;
        }

        public ActionElementMap[] GetElementMapsWithAction(int actionId)
        {
            return entries.FindAll(e => e.actionId == actionId).ToArray();
        }

        public ActionElementMap[] GetElementMapsWithAction(int actionId, bool skipDisabledMaps)
        {
            return skipDisabledMaps && !enabled ? new ActionElementMap[0] : GetElementMapsWithAction(actionId);
        }

        /// <summary>Updates the element map whose id is assignment.elementMapId, or adds a new one.</summary>
        public bool ReplaceOrCreateElementMap(ElementAssignment assignment)
        {
            // Always true in this stub, since Assign never returns null and checks nothing before
            // it edits the map; Rewired returns false when the assignment fails.
            return Assign(assignment) != null;
        }

        public bool DeleteElementMap(int elementMapId)
        {
            return entries.RemoveAll(e => e.id == elementMapId) > 0;
        }

        internal ActionElementMap Assign(ElementAssignment a)
        {
            ActionElementMap m = entries.Find(e => e.id == a.elementMapId);
            if (m == null)
            {
                m = new ActionElementMap();
                m.controllerMap = this;
                entries.Add(m);
            }
            m.actionId = a.actionId;
            m.axisContribution = a.axisContribution;
            m.axisRange = a.axisRange;
            if (controllerType == ControllerType.Keyboard)
            {
                KeyCode key = a.keyboardKey != KeyCode.None ? a.keyboardKey : (KeyCode)a.elementIdentifierId;
                m.elementIdentifierId = (int)key;
                m.elementIdentifierName = key.ToString();
                m.elementType = ControllerElementType.Button;
                return m;
            }
            m.elementIdentifierId = a.elementIdentifierId;
            Joystick joystick = ReInput.controllers.GetController(controllerType, controllerId) as Joystick;
            if (joystick != null && joystick.HasElement(a.elementIdentifierId))
            {
                m.elementIdentifierName = joystick.elementNames[a.elementIdentifierId];
                m.elementType = a.elementIdentifierId < joystick.axisCount ? ControllerElementType.Axis : ControllerElementType.Button;
            }
            else
            {
                m.elementType = a.type == ElementAssignmentType.FullAxis || a.type == ElementAssignmentType.SplitAxis ? ControllerElementType.Axis : ControllerElementType.Button;
            }
            return m;
        }
    }

    public class ActionElementMap
    {
        static int sNextId;

        public int id { get; private set; } = ++sNextId;
        public int actionId { get; internal set; }
        public ControllerMap controllerMap { get; internal set; }
        public ControllerElementType elementType { get; internal set; }
        public int elementIdentifierId { get; internal set; }
        public string elementIdentifierName { get; internal set; }
        public Pole axisContribution { get; internal set; }
        public AxisRange axisRange { get; internal set; }

        public KeyCode keyCode
        {
            get { return controllerMap != null && controllerMap.controllerType == ControllerType.Keyboard ? (KeyCode)elementIdentifierId : KeyCode.None; }
        }

        /// <summary>What this binding adds to its action's value, from the element's current value.</summary>
        internal float Contribution(float value)
        {
            if (elementType == ControllerElementType.Button)
            {
                value = value != 0f ? 1f : 0f;
            }
            else if (axisRange == AxisRange.Full)
            {
                return value;
            }
            else if (axisRange == AxisRange.Positive && value < 0f || axisRange == AxisRange.Negative && value > 0f)
            {
                return 0f;
            }
            return axisContribution == Pole.Negative ? -Math.Abs(value) : Math.Abs(value);
        }
    }

    public struct ElementAssignment
    {
        public ElementAssignmentType type;
        public int elementIdentifierId;
        public AxisRange axisRange;
        public KeyCode keyboardKey;
        public Pole axisContribution;
        public int actionId;
        public int elementMapId;
    }

    /// <summary>One existing binding that a new assignment would clash with.</summary>
    public struct ElementAssignmentConflictInfo
    {
        public int playerId;
        public int actionId;
        public int elementIdentifierId;
        public int elementMapId;
        public KeyCode keyCode;
    }
}
