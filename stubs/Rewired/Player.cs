// Stand-in for Rewired (Player): answers buttons and axes from the states set through ReInput and from its enabled maps.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public class Player
    {
        public int id { get; private set; }
        public ControllerHelper controllers { get; private set; }

        internal readonly Dictionary<int, float> direct = new Dictionary<int, float>();
        readonly Dictionary<int, bool> previous = new Dictionary<int, bool>();
        readonly Dictionary<int, float> downTime = new Dictionary<int, float>();

        internal Player(int id)
        {
            this.id = id;
            controllers = new ControllerHelper(this);
        }

        public bool GetButton(int actionId)
        {
            return Value(actionId) != 0f;
        }

        public bool GetButtonDown(int actionId)
        {
            return GetButton(actionId) && !GetButtonPrev(actionId);
        }

        public bool GetButtonUp(int actionId)
        {
            return !GetButton(actionId) && GetButtonPrev(actionId);
        }

        /// <summary>Whether the button was held in the previous frame.</summary>
        public bool GetButtonPrev(int actionId)
        {
            bool held;
            return previous.TryGetValue(actionId, out held) && held;
        }

        /// <summary>Seconds the button has been held since the frame it went down; 0 when not held.</summary>
        public float GetButtonTimePressed(int actionId)
        {
            float since;
            if (!GetButton(actionId) || !GetButtonPrev(actionId) || !downTime.TryGetValue(actionId, out since))
            {
                return 0f;
            }
            return Time.unscaledTime - since;
        }

        public float GetAxis(int actionId)
        {
            return Value(actionId);
        }

        /// <summary>The value set directly for the action plus what every enabled map of an assigned controller adds.</summary>
        internal float Value(int actionId)
        {
            float v;
            direct.TryGetValue(actionId, out v);
            foreach (ControllerMap map in controllers.maps.all)
            {
                if (!map.enabled)
                {
                    continue;
                }
                Controller c = controllers.GetController(map.controllerType, map.controllerId);
                if (c == null || !c.enabled)
                {
                    continue;
                }
                foreach (ActionElementMap e in map.entries)
                {
                    if (e.actionId == actionId)
                    {
                        v += e.Contribution(c.Value(e.elementIdentifierId));
                    }
                }
            }
            return Mathf.Clamp(v, -1f, 1f);
        }

        /// <summary>End of frame: what was held this frame becomes the previous state of the next.</summary>
        internal void Roll()
        {
            var ids = new HashSet<int>(direct.Keys);
            ids.UnionWith(previous.Keys);
            foreach (InputAction a in ReInput.mapping.actions)
            {
                ids.Add(a.id);
            }
            foreach (int actionId in ids)
            {
                bool held = GetButton(actionId);
                if (held && !GetButtonPrev(actionId))
                {
                    downTime[actionId] = Time.unscaledTime;
                }
                previous[actionId] = held;
            }
        }

        public class ControllerHelper
        {
            readonly Player player;
            readonly List<Controller> assigned = new List<Controller>();

            public MapHelper maps { get; private set; }

            internal ControllerHelper(Player player)
            {
                this.player = player;
                maps = new MapHelper(player);
            }

            public int joystickCount
            {
                get { return Joysticks.Count; }
            }

            public IList<Joystick> Joysticks
            {
                get
                {
                    var list = new List<Joystick>();
                    foreach (Controller c in assigned)
                    {
                        if (c is Joystick j)
                        {
                            list.Add(j);
                        }
                    }
                    return list;
                }
            }

            public Controller GetController(ControllerType controllerType, int controllerId)
            {
                return assigned.Find(c => c.type == controllerType && c.id == controllerId);
            }

            public bool ContainsController(ControllerType controllerType, int controllerId)
            {
                return GetController(controllerType, controllerId) != null;
            }

            public bool ContainsController(Controller controller)
            {
                return controller != null && ContainsController(controller.type, controller.id);
            }

            /// <summary>Assigns a connected controller; a joystick gets this player's maps for it the first time.</summary>
            public void AddController(ControllerType controllerType, int controllerId, bool removeFromOtherPlayers)
            {
                Controller c = ReInput.controllers.GetController(controllerType, controllerId);
                if (c == null || ContainsController(c))
                {
                    return;
                }
                if (removeFromOtherPlayers)
                {
                    foreach (Player other in ReInput.allPlayers)
                    {
                        if (other != player && other.id != ReInput.SystemPlayerId)
                        {
                            other.controllers.RemoveController(controllerType, controllerId);
                        }
                    }
                }
                assigned.Add(c);
                maps.CreateMaps(controllerType, controllerId);
            }

            /// <summary>Unassigns the controller; its maps stay with the player.</summary>
            public void RemoveController(ControllerType controllerType, int controllerId)
            {
                assigned.RemoveAll(c => c.type == controllerType && c.id == controllerId);
            }

            /// <summary>The assigned controller whose elements were set most recently, or null if none was used.</summary>
            public Controller GetLastActiveController()
            {
                Controller last = null;
                foreach (Controller c in assigned)
                {
                    if (c.lastActiveStamp > 0 && (last == null || c.lastActiveStamp > last.lastActiveStamp))
                    {
                        last = c;
                    }
                }
                return last;
            }
        }

        public class MapHelper
        {
            readonly Player player;
            internal readonly List<ControllerMap> all = new List<ControllerMap>();

            internal MapHelper(Player player)
            {
                this.player = player;
            }

            /// <summary>A copy of the list, so callers may add or remove controllers while they walk it.</summary>
            public IEnumerable<ControllerMap> GetAllMaps()
            {
                return all.ToArray();
            }

            public IEnumerable<ControllerMap> GetAllMapsInCategory(int categoryId)
            {
                return all.FindAll(m => m.categoryId == categoryId);
            }

            public ControllerMap GetMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId)
            {
                return all.Find(m => m.controllerType == controllerType && m.controllerId == controllerId && m.categoryId == categoryId && m.layoutId == layoutId);
            }

            public ControllerMap GetFirstMapInCategory(ControllerType controllerType, int controllerId, int categoryId)
            {
                return all.Find(m => m.controllerType == controllerType && m.controllerId == controllerId && m.categoryId == categoryId);
            }

            public ActionElementMap GetFirstButtonMapWithAction(ControllerType controllerType, int actionId, bool skipDisabledMaps)
            {
                foreach (ControllerMap m in all)
                {
                    if (m.controllerType != controllerType || skipDisabledMaps && !m.enabled)
                    {
                        continue;
                    }
                    ActionElementMap e = m.entries.Find(x => x.actionId == actionId && x.elementType == ControllerElementType.Button);
                    if (e != null)
                    {
                        return e;
                    }
                }
                return null;
            }

            /// <summary>Puts back the InputManager's default bindings in every map of that controller type.</summary>
            public void LoadDefaultMaps(ControllerType controllerType)
            {
                foreach (ControllerMap m in all)
                {
                    if (m.controllerType == controllerType)
                    {
                        m.entries = ReInput.DefaultEntries(player.id, m);
                    }
                }
            }

            internal void CreateMaps(ControllerType controllerType, int controllerId)
            {
                if (all.Exists(m => m.controllerType == controllerType && m.controllerId == controllerId))
                {
                    return;
                }
                foreach (ControllerMap m in ReInput.NewMaps(player.id, controllerType, controllerId))
                {
                    all.Add(m);
                }
            }
        }
    }
}
