// Stand-in for Rewired (InputMapper): while started, the first key or joystick element newly pressed becomes the context's binding.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public class InputMapper
    {
        public enum ConflictResponse
        {
            Cancel,
            Replace,
            Add
        }

        public class Context
        {
            public int actionId;
            public AxisRange actionRange = AxisRange.Full;
            public ControllerMap controllerMap;
            public ActionElementMap actionElementMapToReplace;
        }

        public class Options
        {
            public bool allowAxes = true;
            /// <summary>
            /// Nothing in this stub reads this option and no modifier keys are ever recorded, while
            /// Rewired's ElementAssignment can carry modifier keys with a keyboard key.
            /// </summary>
            public bool allowKeyboardKeysWithModifiers = true;
            public bool checkForConflicts = true;
            public bool checkForConflictsWithAllPlayers;
            public ConflictResponse defaultActionWhenConflictFound = ConflictResponse.Replace;
            /// <summary>Seconds before TimedOutEvent; 0 waits for ever.</summary>
            public float timeout = 5f;
        }

        public class InputMappedEventData
        {
            public ActionElementMap actionElementMap;
        }

        public class TimedOutEventData
        {
        }

        public class ConflictFoundEventData
        {
            public ElementAssignment assignment;
            public IList<ElementAssignmentConflictInfo> conflicts;
            /// <summary>Call with the answer: Replace drops the clashing bindings, Add keeps them, Cancel assigns nothing.</summary>
            public Action<ConflictResponse> responseCallback;
        }

        public Options options = new Options();

        public event Action<InputMappedEventData> InputMappedEvent;
        public event Action<ConflictFoundEventData> ConflictFoundEvent;
        public event Action<TimedOutEventData> TimedOutEvent;

        Context context;
        float startTime;
        bool awaitingResponse;
        readonly HashSet<int> held = new HashSet<int>();

        public bool Start(Context context)
        {
            if (context == null || context.controllerMap == null)
            {
                return false;
            }
            this.context = context;
            startTime = Time.unscaledTime;
            awaitingResponse = false;
            held.Clear();
            Controller c = Source();
            if (c != null)
            {
                held.UnionWith(Active(c));
            }
            ReInput.SetPolling(this, true);
            return true;
        }

        /// <summary>
        /// This stub raises no event on stopping, unlike Rewired's InputMapper, which reports a
        /// stop through its own stopped event.
        /// </summary>
        public void Stop()
        {
            context = null;
            ReInput.SetPolling(this, false);
        }

        Controller Source()
        {
            return ReInput.controllers.GetController(context.controllerMap.controllerType, context.controllerMap.controllerId);
        }

        static List<int> Active(Controller c)
        {
            var ids = new List<int>();
            foreach (KeyValuePair<int, float> pair in c.values)
            {
                if (Math.Abs(pair.Value) >= 0.5f)
                {
                    ids.Add(pair.Key);
                }
            }
            return ids;
        }

        /// <summary>Called by ReInput at the end of each frame while started.</summary>
        internal void Poll()
        {
            if (awaitingResponse)
            {
                return;
            }
            if (options.timeout > 0f && Time.unscaledTime - startTime >= options.timeout)
            {
                Stop();
                TimedOutEvent?.Invoke(new TimedOutEventData());
                return;
            }
            Controller c = Source();
            if (c == null)
            {
                return;
            }
            List<int> active = Active(c);
            List<int> fresh = active.FindAll(id => !held.Contains(id) && (options.allowAxes || !IsAxis(c, id)));
            held.Clear();
            held.UnionWith(active);
            if (fresh.Count > 0)
            {
                Offer(MakeAssignment(c, fresh[0]));
            }
        }

        static bool IsAxis(Controller c, int elementId)
        {
            var joystick = c as Joystick;
            return joystick != null && elementId < joystick.axisCount;
        }

        ElementAssignment MakeAssignment(Controller c, int elementId)
        {
            var a = new ElementAssignment();
            a.actionId = context.actionId;
            a.elementIdentifierId = elementId;
            a.elementMapId = context.actionElementMapToReplace != null ? context.actionElementMapToReplace.id : -1;
            a.axisContribution = context.actionRange == AxisRange.Negative ? Pole.Negative : Pole.Positive;
            if (c.type == ControllerType.Keyboard)
            {
                a.type = ElementAssignmentType.KeyboardKey;
                a.keyboardKey = (KeyCode)elementId;
            }
            else if (!IsAxis(c, elementId))
            {
                a.type = ElementAssignmentType.Button;
            }
            else if (context.actionRange == AxisRange.Full)
            {
                a.type = ElementAssignmentType.FullAxis;
            }
            else
            {
                a.type = ElementAssignmentType.SplitAxis;
                a.axisRange = c.Value(elementId) > 0f ? AxisRange.Positive : AxisRange.Negative;
            }
            return a;
        }

        void Offer(ElementAssignment a)
        {
            List<ActionElementMap> clashing = Conflicts(a);
            if (clashing.Count == 0)
            {
                Assign(a);
                return;
            }
            if (ConflictFoundEvent == null)
            {
                Respond(options.defaultActionWhenConflictFound, a, clashing);
                return;
            }
            var data = new ConflictFoundEventData();
            data.assignment = a;
            data.conflicts = clashing.ConvertAll(e => new ElementAssignmentConflictInfo
            {
                playerId = e.controllerMap.playerId,
                actionId = e.actionId,
                elementIdentifierId = e.elementIdentifierId,
                elementMapId = e.id,
                keyCode = e.keyCode
            });
            data.responseCallback = response => Respond(response, a, clashing);
            awaitingResponse = true;
            ConflictFoundEvent(data);
        }

        void Respond(ConflictResponse response, ElementAssignment a, List<ActionElementMap> clashing)
        {
            awaitingResponse = false;
            if (context == null || response == ConflictResponse.Cancel)
            {
                return;
            }
            if (response == ConflictResponse.Replace)
            {
                foreach (ActionElementMap e in clashing)
                {
                    e.controllerMap.DeleteElementMap(e.id);
                }
            }
            Assign(a);
        }

        void Assign(ElementAssignment a)
        {
            ActionElementMap mapped = context.controllerMap.Assign(a);
            Stop();
            InputMappedEvent?.Invoke(new InputMappedEventData { actionElementMap = mapped });
        }

        /// <summary>Bindings of the same element in maps of the same category, for this player or all players but the system one.</summary>
        List<ActionElementMap> Conflicts(ElementAssignment a)
        {
            var result = new List<ActionElementMap>();
            if (!options.checkForConflicts)
            {
                return result;
            }
            ControllerMap target = context.controllerMap;
            foreach (Player p in ReInput.allPlayers)
            {
                if (p.id != target.playerId && (!options.checkForConflictsWithAllPlayers || p.id == ReInput.SystemPlayerId))
                {
                    continue;
                }
                foreach (ControllerMap m in p.controllers.maps.all)
                {
                    if (m.controllerType != target.controllerType || m.controllerId != target.controllerId || m.categoryId != target.categoryId)
                    {
                        continue;
                    }
                    result.AddRange(m.entries.FindAll(e => e.elementIdentifierId == a.elementIdentifierId && e.id != a.elementMapId));
                }
            }
            return result;
        }
    }
}
