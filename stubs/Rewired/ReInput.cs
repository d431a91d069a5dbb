// Stand-in for Rewired (ReInput): players, controllers, the action table and saved maps, plus the calls the host and tests use to set input.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public static class ReInput
    {
        public const int SystemPlayerId = 9999999;

        static InputManager sManager;
        static readonly List<Player> sPlayers = new List<Player>();
        static readonly List<InputMapper> sMappers = new List<InputMapper>();
        internal static long activityCounter;
        static int sNextJoystickId;

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;

        public static bool isReady
        {
            get { return sManager != null; }
        }

        /// <summary>Null until an InputManager has started.</summary>
        public static PlayerHelper players { get; private set; }
        public static ControllerHelper controllers { get; } = new ControllerHelper();
        public static MappingHelper mapping { get; } = new MappingHelper();
        public static UserDataStore userDataStore { get; } = new UserDataStore();

        internal static List<Player> allPlayers
        {
            get { return sPlayers; }
        }

        #region Host and test API
        public static void SetButton(int playerId, int actionId, bool pressed)
        {
            SetAxis(playerId, actionId, pressed ? 1f : 0f);
        }

        public static void SetAxis(int playerId, int actionId, float value)
        {
            players.GetPlayer(playerId).direct[actionId] = value;
        }

        /// <summary>Presses or releases a keyboard key; players read it through their keyboard maps.</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            controllers.Keyboard.Set((int)key, pressed ? 1f : 0f);
        }

        /// <summary>Sets a joystick element: axes are ids 0.., buttons follow them, as given to ConnectJoystick.</summary>
        public static void SetJoystickElement(int joystickId, int elementId, float value)
        {
            controllers.GetController(ControllerType.Joystick, joystickId).Set(elementId, value);
        }

        /// <summary>Connects a joystick and raises ControllerConnectedEvent; returns its id.</summary>
        public static int ConnectJoystick(Guid hardwareTypeGuid, string[] axisNames, string[] buttonNames)
        {
            var joystick = new Joystick(sNextJoystickId++, hardwareTypeGuid, axisNames, buttonNames);
            controllers.joysticks.Add(joystick);
            ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(ControllerType.Joystick, joystick.id));
            return joystick.id;
        }

        /// <summary>Raises ControllerPreDisconnectEvent, then takes the joystick from every player.</summary>
        public static void DisconnectJoystick(int joystickId)
        {
            Joystick joystick = controllers.joysticks.Find(j => j.id == joystickId);
            if (joystick == null)
            {
                return;
            }
            ControllerPreDisconnectEvent?.Invoke(new ControllerStatusChangedEventArgs(ControllerType.Joystick, joystickId));
            foreach (Player p in sPlayers)
            {
                p.controllers.RemoveController(ControllerType.Joystick, joystickId);
            }
            joystick.isConnected = false;
            controllers.joysticks.Remove(joystick);
        }
        #endregion

        internal static void Initialize(InputManager manager)
        {
            sManager = manager;
            mapping.actions.Clear();
            mapping.actions.AddRange(manager.actions);
            sPlayers.Clear();
            for (int i = 0; i <= manager.playerCount; i++)
            {
                var player = new Player(i == manager.playerCount ? SystemPlayerId : i);
                sPlayers.Add(player);
                player.controllers.maps.CreateMaps(ControllerType.Keyboard, 0);
                if (Array.IndexOf(manager.keyboardPlayerIds, player.id) >= 0)
                {
                    player.controllers.AddController(ControllerType.Keyboard, 0, false);
                }
            }
            players = new PlayerHelper();
            EngineLoop.endOfFrameListeners -= OnEndOfFrame;
            EngineLoop.endOfFrameListeners += OnEndOfFrame;
        }

        /// <summary>The manager is gone: players, actions and all input states go with it (saved maps stay in PlayerPrefs).</summary>
        internal static void Shutdown(InputManager manager)
        {
            if (sManager != manager)
            {
                return;
            }
            sManager = null;
            players = null;
            sPlayers.Clear();
            sMappers.Clear();
            mapping.actions.Clear();
            controllers.joysticks.Clear();
            controllers.Keyboard.values.Clear();
            controllers.Keyboard.lastActiveStamp = 0;
            sNextJoystickId = 0;
            EngineLoop.endOfFrameListeners -= OnEndOfFrame;
        }

        static void OnEndOfFrame()
        {
            foreach (InputMapper mapper in sMappers.ToArray())
            {
                mapper.Poll();
            }
            foreach (Player p in sPlayers)
            {
                p.Roll();
            }
        }

        internal static void SetPolling(InputMapper mapper, bool polling)
        {
            sMappers.Remove(mapper);
            if (polling)
            {
                sMappers.Add(mapper);
            }
        }

        /// <summary>The maps a player gets for a controller: one per category and layout that the bindings name for it.</summary>
        internal static List<ControllerMap> NewMaps(int playerId, ControllerType controllerType, int controllerId)
        {
            var maps = new List<ControllerMap>();
            foreach (InputManager.Binding b in sManager.bindings)
            {
                if (b.controllerType == controllerType && (b.playerId == -1 || b.playerId == playerId)
                    && !maps.Exists(m => m.categoryId == b.categoryId && m.layoutId == b.layoutId))
                {
                    var map = new ControllerMap(playerId, controllerType, controllerId, b.categoryId, b.layoutId);
                    map.entries = LoadSaved(map) ?? DefaultEntries(playerId, map);
                    maps.Add(map);
                }
            }
            return maps;
        }

        internal static List<ActionElementMap> DefaultEntries(int playerId, ControllerMap map)
        {
            List<ActionElementMap> kept = map.entries;
            map.entries = new List<ActionElementMap>();
            foreach (InputManager.Binding b in sManager.bindings)
            {
                if (b.controllerType == map.controllerType && (b.playerId == -1 || b.playerId == playerId)
                    && b.categoryId == map.categoryId && b.layoutId == map.layoutId)
                {
                    var a = new ElementAssignment();
                    a.actionId = mapping.GetAction(b.action).id;
                    a.keyboardKey = b.keyCode;
                    a.elementIdentifierId = b.elementIdentifierId;
                    a.axisContribution = b.axisContribution;
                    a.axisRange = b.axisRange;
                    a.type = b.elementType == ControllerElementType.Axis ? ElementAssignmentType.FullAxis : ElementAssignmentType.Button;
                    a.elementMapId = -1;
                    ActionElementMap e = map.Assign(a);
                    if (map.controllerType == ControllerType.Joystick)
                    {
                        e.elementIdentifierName = b.elementIdentifierName ?? e.elementIdentifierName;
                        e.elementType = b.elementType;
                    }
                }
            }
            List<ActionElementMap> entries = map.entries;
            map.entries = kept;
            return entries;
        }

        static string SaveKey(ControllerMap map)
        {
            return "Rewired/" + map.playerId + "/" + map.controllerType + "/" + map.categoryId + "/" + map.layoutId;
        }

        /// <summary>One saved binding, as JsonUtility writes it to PlayerPrefs.</summary>
        [Serializable]
        class SavedEntry
        {
            public int actionId;
            public ControllerElementType elementType;
            public int elementIdentifierId;
            public string elementIdentifierName;
            public Pole axisContribution;
            public AxisRange axisRange;
        }

        [Serializable]
        class SavedMap
        {
            public SavedEntry[] entries;
        }

        static void Save(ControllerMap map)
        {
            var saved = new SavedMap { entries = map.entries.ConvertAll(e => new SavedEntry { actionId = e.actionId, elementType = e.elementType,
                elementIdentifierId = e.elementIdentifierId, elementIdentifierName = e.elementIdentifierName,
                axisContribution = e.axisContribution, axisRange = e.axisRange }).ToArray() };
            PlayerPrefs.SetString(SaveKey(map), JsonUtility.ToJson(saved));
        }

        /// <summary>The map's bindings as last saved, or null when it was never saved.</summary>
        static List<ActionElementMap> LoadSaved(ControllerMap map)
        {
            string json = PlayerPrefs.GetString(SaveKey(map), null);
            if (json == null)
            {
                return null;
            }
            return new List<ActionElementMap>(Array.ConvertAll(JsonUtility.FromJson<SavedMap>(json).entries, e => new ActionElementMap { actionId = e.actionId,
                controllerMap = map, elementType = e.elementType, elementIdentifierId = e.elementIdentifierId,
                elementIdentifierName = e.elementIdentifierName, axisContribution = e.axisContribution, axisRange = e.axisRange }));
        }

        public class PlayerHelper
        {
            /// <summary>The players plus the system player.</summary>
            public int allPlayerCount
            {
                get { return sPlayers.Count; }
            }

            public Player SystemPlayer
            {
                get { return GetSystemPlayer(); }
            }

            public Player GetPlayer(int playerId)
            {
                return sPlayers.Find(p => p.id == playerId);
            }

            public Player GetSystemPlayer()
            {
                return GetPlayer(SystemPlayerId);
            }

            public IList<Player> GetPlayers(bool includeSystemPlayer)
            {
                return sPlayers.FindAll(p => includeSystemPlayer || p.id != SystemPlayerId);
            }
        }

        public class ControllerHelper
        {
            public Keyboard Keyboard { get; } = new Keyboard();
            internal readonly List<Joystick> joysticks = new List<Joystick>();

            public Joystick[] GetJoysticks()
            {
                return joysticks.ToArray();
            }

            public Controller[] GetControllers(ControllerType controllerType)
            {
                // Any controller type other than Keyboard gets the connected joysticks here,
                // unlike Rewired, which returns the controllers of the type asked for, such as the
                // mouse.
                return controllerType == ControllerType.Keyboard ? new Controller[] { Keyboard } : joysticks.ToArray();
            }

            public Controller GetController(ControllerType controllerType, int controllerId)
            {
                if (controllerType == ControllerType.Keyboard)
                {
                    return Keyboard;
                }
                return joysticks.Find(j => j.id == controllerId);
            }

            public bool IsControllerAssigned(ControllerType controllerType, int controllerId)
            {
                return sPlayers.Exists(p => p.controllers.ContainsController(controllerType, controllerId));
            }

            public bool IsControllerAssignedToPlayer(ControllerType controllerType, int controllerId, int playerId)
            {
                Player player = sPlayers.Find(p => p.id == playerId);
                return player != null && player.controllers.ContainsController(controllerType, controllerId);
            }
        }

        public class MappingHelper
        {
            internal readonly List<InputAction> actions = new List<InputAction>();

            public InputAction GetAction(int actionId)
            {
                return actions.Find(a => a.id == actionId);
            }

            public InputAction GetAction(string actionName)
            {
                return actions.Find(a => a.name == actionName);
            }

            public IEnumerable<InputAction> UserAssignableActionsInCategory(int categoryId, bool sort)
            {
                return actions.FindAll(a => a.userAssignable && a.categoryId == categoryId);
            }
        }

        /// <summary>Keeps each player's edited maps in PlayerPrefs; Load puts them back and new maps start from them.</summary>
        public class UserDataStore
        {
            public void Save()
            {
                foreach (Player p in sPlayers)
                {
                    foreach (ControllerMap m in p.controllers.maps.all)
                    {
                        ReInput.Save(m);
                    }
                }
            }

            public void Load()
            {
                foreach (Player p in sPlayers)
                {
                    foreach (ControllerMap m in p.controllers.maps.all)
                    {
                        m.entries = LoadSaved(m) ?? m.entries;
                    }
                }
            }
        }
    }
}
