/*
 * Wraps one Rewired player for a numbered local user, polling its axes and buttons each frame and
 * forwarding them to joystickListeners and keyListeners as a direction and as Down, Pressed, Up
 * and Click states. It also picks the controllers and maps the player uses, following a saved
 * keyboard-or-joystick preference and Rewired's connect and pre-disconnect events. A default user
 * bound to Rewired's system player reads the UI axes, enables all its maps and, on a button
 * release, hands an unclaimed joystick to the first numbered user without one. Numbered users also
 * give each joystick they gain to the default UI user.
 */
using System.Collections;
using System.Collections.Generic;
using Rewired;

using UnityEngine;

public class UserInput : MonoBehaviour 
{
	public const int INVALID_USER = -1;

	[SerializeField] [HideInInspector] protected int mPlayerID;
	protected Player player;

	protected bool mUseUIControls;

	public delegate void JoystickListeners(Directions direction, Vector3 rawMovement, bool uimove);
	public delegate void KeyListeners(ActionKey actionKey, KeyState keyState);

	protected float mLastKeyInputTime;
	public enum JoystickState { Uninitialized, Disconnected, Connected }

	public KeyListeners keyListeners;
	public JoystickListeners joystickListeners;
	public bool isDefaultUser;

	public ActionKey[] actions = new ActionKey[0];
	public ActionKey[] uiActions = new ActionKey[0];

	[SerializeField] protected float clickTime = 0.2f;
	/// <summary>
	/// Hold time per action id, stored while the button is held and read on release to detect
	/// clicks.
	/// </summary>
	protected float[] timePressedByAction = new float[15];

	protected bool useVibration = true;

	public int playerID
	{
		get {  return mPlayerID;}
		set { 
			// The default user ignores the assigned value and takes the id of Rewired's system
			// player, when Rewired is ready.
			if (isDefaultUser)
			{
				if (ReInput.isReady && ReInput.players != null)
					player = ReInput.players.SystemPlayer;

				if (player != null)
					mPlayerID = player.id;

				return;
			}

			// Other users are 1-based: id 2 binds Rewired player index 1, and an id of 0 or less
			// destroys this component.
			mPlayerID = value; 

			// The vibration setting is stored per user id and defaults to on.
			useVibration = CustomPlayerPrefs.GetBool("VIBRATION_ON_" + mPlayerID, true);

			if (ReInput.players != null && mPlayerID > 0)
			{
				player = ReInput.players.GetPlayer(mPlayerID - 1);
			}
			else
	 			Destroy(this);
		}
	}
	
	public float secondsForClick => clickTime;
	public bool useUIControls
	{
		get { return mUseUIControls; }
		set { mUseUIControls = value; }
	}

	protected Vector3 mDirectionalInput = Vector3.zero;
	public Vector3 directionalInput
	{
		get { return mDirectionalInput; }
		protected set { mDirectionalInput = value; }
	}

	public float threshold = 0.1f;

	public float lastKeyInputTime {
		get {
			return mLastKeyInputTime;
		}
		protected set {
			mLastKeyInputTime = value;
		}
	}

	public JoystickState joystickConnectionStatus { get; protected set; }
	public bool joystickDisconnectedOrUninitialized => joystickConnectionStatus == JoystickState.Disconnected || joystickConnectionStatus == JoystickState.Uninitialized;
	public bool joystickDisconnected => joystickConnectionStatus == JoystickState.Disconnected;

	public bool isUsingJoystick { get; protected set; }
	public Controller currentController { get; protected set; }
		
	void Awake()
	{
		UserInputManager.SubscribeUserInput(this);
	}

	void Start () 
	{	
		// Reassigning runs the setter on the serialized id, so the Rewired player is resolved
		// before anything below uses it.
		playerID = playerID;

		// player stays null when the setter found none, as when it destroyed this component.
		if (this == null || player == null)
			return;

		useVibration = CustomPlayerPrefs.GetBool("VIBRATION_ON_" + mPlayerID, true);

		// Uninitialized lets UpdateControllerStatus probe for an already connected preferred
		// joystick.
		joystickConnectionStatus = JoystickState.Uninitialized;
		
		isUsingJoystick = player.controllers.joystickCount > 0;
		UpdateControllerStatus();
		
		ReInput.ControllerConnectedEvent += OnControllerConnected;
		ReInput.ControllerPreDisconnectEvent += OnControllerDisconnected;
	}	

	void OnDestroy()
	{
		UserInputManager.UnsubscribeUserInput(this);

		ReInput.ControllerConnectedEvent -= OnControllerConnected;
		ReInput.ControllerPreDisconnectEvent -= OnControllerDisconnected;
	}

	void Update () 
	{	
		// A player id with no Rewired player destroys this component only at the end of the frame.
		if (player == null)
			return;

		// UI mode and the default user read the UI axes; gameplay reads the in-game axes.
		if (useUIControls || isDefaultUser)
			directionalInput = new Vector3(player.GetAxis(InputMappings.Horizontal_UI), player.GetAxis(InputMappings.Vertical_UI), 0f);
		else 
			directionalInput = new Vector3(player.GetAxis(InputMappings.Horizontal), player.GetAxis(InputMappings.Vertical), 0f);

		// Each axis under threshold is zeroed on its own: with 0.1, (0.05, 0.8) becomes (0, 0.8).
		if (Mathf.Abs(directionalInput.x) < this.threshold)
			directionalInput = new Vector3(0f, directionalInput.y, 0f);

		if (Mathf.Abs(directionalInput.y) < this.threshold)
			directionalInput = new Vector3(directionalInput.x, 0f, 0f);

		Directions direction = DirectionUtilities.VectorToDirectionStrict(mDirectionalInput, 0f);
		if (joystickListeners != null)
			joystickListeners(direction, directionalInput, useUIControls);

		CheckInputs(useUIControls ? uiActions : actions);

		// The default user also watches gameplay actions to auto-assign joysticks; numbered users
		// in gameplay track the last active controller.
		if (isDefaultUser)
		 	 CheckInputsForAutoAssign(actions);
		else if (!useUIControls && isUsingJoystick)
			currentController = player.controllers.GetLastActiveController();
	}

	public bool GetButton(ActionKey actionKey)
	{
		return player.GetButton((int)actionKey);
	}

	public bool GetButtonUp(ActionKey actionKey)
	{
		return player.GetButtonUp((int)actionKey);
	}

	public bool GetButtonDown(ActionKey actionKey)
	{
		return player.GetButtonDown((int)actionKey);
	}

	public bool GetButtonPrev(ActionKey actionKey)
	{
		return player.GetButtonPrev((int)actionKey);
	}

	public float GetButtonTimePressed(ActionKey actionKey)
	{
		return player.GetButtonTimePressed((int)actionKey);
	}
	
	void CheckInputs(ActionKey[] actions_)
	{
		for (int i = 0; i < actions_.Length; ++i)
		{
			if (keyListeners == null)
				return;

			var key = actions_[i];
			int intKey = (int)key;

			// Per action and frame only one state is raised, checked as Down, then held, then Up;
			// each one refreshes lastKeyInputTime.
			if (player.GetButtonDown(intKey))
			{
				lastKeyInputTime = InGameTime.time;
				keyListeners(key, KeyState.Down);	
			}
			else if (player.GetButton(intKey))
			{
				lastKeyInputTime = InGameTime.time;

				timePressedByAction[intKey] = player.GetButtonTimePressed(intKey);	
				keyListeners(key, KeyState.Pressed);
			}
			else if (player.GetButtonUp(intKey))
			{
				lastKeyInputTime = InGameTime.time;
				keyListeners(key, KeyState.Up);

				float timePressed = timePressedByAction[intKey];
			
				// A release after a hold shorter than clickTime also raises Click, after Up: with
				// clickTime 0.2, a 0.15 s hold gives Up then Click. The stored time is cleared
				// only when a click fires.
				if (timePressed > 0f && timePressed < clickTime)
				{
					timePressedByAction[intKey] = 0f;

					if (keyListeners != null) keyListeners(key, KeyState.Click);
				}
			}
		}
	}

	void CheckInputsForAutoAssign(ActionKey[] actions_)
	{
		if (!isDefaultUser)
			return;

		for (int i = 0; i < actions_.Length; ++i)
		{
			var key = actions_[i];
			int intKey = (int)key;

			if (player.GetButtonUp(intKey))
			{
				CheckAndAssignJoystickUnassigned(key, intKey);
			}
		}
	}

	public void UpdateControllerStatus()
	{
		if (player == null)
			return;

		// The default user takes every joystick and the keyboard and enables all its maps,
		// skipping the preference logic below.
		if (isDefaultUser)
		{
			var joysticks = ReInput.controllers.GetJoysticks();
			if (joysticks != null)
			{
				for (int i = 0; i < joysticks.Length; ++i)
				{
					AddController(ControllerType.Joystick, joysticks[i].id);
				}
			}

			Keyboard keyboard = ReInput.controllers.Keyboard;

			AddController(ControllerType.Keyboard, keyboard.id);

			foreach (var map in player.controllers.maps.GetAllMaps())
			{
				map.enabled = true;
			}

			return;
		}

		int connectionTypeInt = CustomPlayerPrefs.GetInt("CTYPE_" + player.id.ToString(), -1);

		// Saved preference per Rewired id: 1 means joystick; anything else, including the unset
		// -1, means keyboard.
		ControllerType preferedControllerType = connectionTypeInt == 1 ? ControllerType.Joystick : ControllerType.Keyboard;

		// A disconnected joystick forces keyboard maps whatever the preference.
		ControllerType currentControllerMapType = joystickConnectionStatus != JoystickState.Disconnected ? preferedControllerType : ControllerType.Keyboard;
	
		var maps = player.controllers.maps.GetAllMaps().GetEnumerator();

		ControllerMap joystickMapToEnable = null;

		while (maps.MoveNext())
		{
			ControllerMap map = maps.Current;

			// Category 1 maps are enabled for every controller type.
			if (map.categoryId == 1)
			{
				map.enabled = true;
				continue;
			}

			// Maps of the chosen type are enabled, and the last one seen is kept to show that a
			// match was found.
			if (map.controllerType == currentControllerMapType)
			{
				map.enabled = true;
				joystickMapToEnable = map;
			}
			else if (preferedControllerType == ControllerType.Joystick && joystickDisconnectedOrUninitialized)
			{
				// When a joystick is preferred but not yet known to be connected, the map's
				// controller is looked up; a connected one switches the choice to joystick and
				// restarts the scan. The status then becomes Connected, so this branch, and the
				// restart, happens at most once.
				Controller lastJoystickController = ReInput.controllers.GetController(preferedControllerType, map.controllerId);

				if (lastJoystickController != null && lastJoystickController.isConnected)
				{
					joystickConnectionStatus = JoystickState.Connected;
					currentControllerMapType = ControllerType.Joystick;

					maps = player.controllers.maps.GetAllMaps().GetEnumerator();
				}
			}
		}

		// If a joystick was chosen but no joystick map matched, the first in-game category map of
		// another controller type is enabled instead.
		if (joystickMapToEnable == null && currentControllerMapType == ControllerType.Joystick)
		{
			maps = player.controllers.maps.GetAllMapsInCategory(InputMappings.CategoryInGame).GetEnumerator();
			
			while (maps.MoveNext())
			{
				ControllerMap map = maps.Current;

				if (map.categoryId == 0 && map.controllerType != currentControllerMapType)
				{
					map.enabled = true;
					break;
				}
			}
		}

		// An unset preference is saved from the type chosen here, 1 for joystick and 0 for
		// keyboard.
		if (connectionTypeInt == -1)
		{
			connectionTypeInt = currentControllerMapType == ControllerType.Joystick ? 1 : 0;
			CustomPlayerPrefs.SetInt("CTYPE_" + player.id.ToString(), connectionTypeInt);
			CustomPlayerPrefs.Save();
		}

		// Numbered users then refresh the default UI user's controllers as well.
		if (!isDefaultUser)
		{
			var uiInput = UserInputManager.instance.DefaultUIUserInput();

			if (uiInput != null)
				uiInput.UpdateControllerStatus();
		}
	}

	public Controller LastActiveController()
	{
		// The cached controller is reused only while it is enabled, connected and still assigned
		// to this player; otherwise Rewired's last active controller replaces it.
		if (currentController == null || !currentController.enabled || !currentController.isConnected || !HasController(currentController.type, currentController.id))
			currentController = player.controllers.GetLastActiveController();

		return currentController;
	}

	public void AddController(ControllerType controllerType, int controllerId)
	{
		Controller controller = player.controllers.GetController(controllerType, controllerId);
		if (controller != null)
		{
			// An already assigned controller just becomes current.
			currentController = controller;
		}
		else
		{
			// The last argument removes the controller from other players, so a numbered user's
			// joystick becomes exclusive while the keyboard and the default user's controllers
			// stay shared.
			player.controllers.AddController(controllerType, controllerId, !isDefaultUser && controllerType != ControllerType.Keyboard);
			isUsingJoystick = player.controllers.joystickCount > 0;

			currentController = player.controllers.GetController(controllerType, controllerId);
		}

		// For a numbered user's joystick, the first map for that controller is enabled, the status
		// turns Connected if the device is connected, and the default UI user gets the controller
		// as well.
		if (!isDefaultUser && controllerType != ControllerType.Keyboard)
		{
			var maps = player.controllers.maps.GetAllMaps();
			foreach (var map in maps)
			{
				if (map.controllerType == controllerType && map.controllerId == controllerId)
				{
					map.enabled = true;
					break;
				}
			}

			controller = ReInput.controllers.GetController(controllerType, controllerId);
			if (controller != null && controller.isConnected)
			{
				joystickConnectionStatus = JoystickState.Connected;
			}

			var uiInput = UserInputManager.instance.DefaultUIUserInput();
			if (uiInput != null)
				uiInput.AddController(controllerType, controllerId);
		}

		if (isDefaultUser)
		{
			var maps = player.controllers.maps.GetAllMaps();
			
			foreach (var map in maps)
			{
				map.enabled = true;
			}
		}
	}
	
	public void RemoveController(ControllerType controllerType, int controllerId)
	{
		if (player.controllers.ContainsController(controllerType, controllerId))
		{
			player.controllers.RemoveController(controllerType, controllerId);
			isUsingJoystick = player.controllers.joystickCount > 0;
			// After a removal the first remaining joystick, if any, becomes current.
			if (isUsingJoystick)
			{
				foreach (Joystick joystick in player.controllers.Joysticks)
				{
					currentController = joystick;
					if (currentController != null)
						break;
				}
			}
		}

		if (!isDefaultUser && controllerType != ControllerType.Keyboard)
		{
			var uiInput = UserInputManager.instance.DefaultUIUserInput();
			if (uiInput != null)
				uiInput.AddController(controllerType, controllerId);
		}
	}

	protected void OnControllerConnected(ControllerStatusChangedEventArgs args)
	{
		var controllerType = args.controllerType;
		if(controllerType != ControllerType.Joystick)
			return;

		var controllerId = args.controllerId;

		// Rewired player indices are one less than playerID; the default user accepts every
		// joystick.
		if(isDefaultUser || ReInput.controllers.IsControllerAssignedToPlayer(controllerType, controllerId, playerID - 1))
		{
			AddController(controllerType, controllerId);
		}
	}

	public bool HasController(ControllerType controllerType, int controllerId)
	{
		return player.controllers.ContainsController(controllerType, controllerId);
	}

	protected void OnControllerDisconnected(ControllerStatusChangedEventArgs args)
	{
		var controllerType = args.controllerType;
		if(controllerType != ControllerType.Joystick)
			return;

		var controllerId = args.controllerId;

		// The pre-disconnect event runs while the controller is still known to Rewired, so the
		// assignment check can still succeed.
		if(!isDefaultUser && ReInput.controllers.IsControllerAssignedToPlayer(controllerType, controllerId, playerID - 1))
		{		
			RemoveController(controllerType, controllerId);
		}
	}

	protected void CheckAndAssignJoystickUnassigned(ActionKey actionKey, int actionId)
	{
		// Runs for the default user on a button release: a joystick that was last active is
		// offered to users 1, 2 and so on in turn, until UserInputForID returns null.
		int joysticksCount = player.controllers.joystickCount;
		if (joysticksCount == 0)
			return;

		Controller lastActiveController = player.controllers.GetLastActiveController();
		if (lastActiveController == null)
			return;

		ControllerType controllerType = lastActiveController.type;
		if (controllerType != ControllerType.Joystick)
			return;

		var manager = UserInputManager.instance;
		int otherUserID = 1;
		int controllerId = lastActiveController.id;

		UserInput otherUser;
		while((otherUser = manager.UserInputForID(otherUserID, false)) != null)
		{
			++otherUserID;

			// The first user with no joystick takes it, and the search ends early if a user
			// already has it. Example: user 1 holds joystick A and user 2 none, so a release on
			// joystick B passes user 1 and lands on user 2.
			if (!otherUser.isUsingJoystick)
			{
				otherUser.AddController(controllerType, controllerId);
				return;
			}

			if(otherUser.HasController(controllerType, controllerId))
			{
				return;
			}
		}
	}

	public void AssignLastJoystickUsed()
	{
		Controller controller = LastActiveController();
		
		if(controller == null || controller.type != ControllerType.Joystick)
		{
			return;
		}

		AddController(ControllerType.Joystick, controller.id);
	}

	public void SetVibration(float magnitude, float duration)
	{
		if (!IsVibrationEnabled())
			return;

		Controller controller = LastActiveController();

		if(controller != null && controller.type == ControllerType.Joystick)
		{
			// Clamped to 0..1 and sent to motor 0 of every joystick of this player, but only when
			// the last active controller is a joystick.
			magnitude = Mathf.Clamp01(magnitude);
			
			IList<Joystick> joysticks = player.controllers.Joysticks;
			foreach(Joystick joystick in joysticks)
			{
				joystick.SetVibration(0, magnitude, duration);
			}
		}
	}

	public void SetVibrationEnabled(bool value)
	{
		useVibration = value;
		// The full-strength half-second pulse plays only when vibration was just turned on, since
		// SetVibration checks the flag set above; the value is then saved per user id.
		SetVibration(1f, 0.5f);
		CustomPlayerPrefs.SetBool("VIBRATION_ON_" + mPlayerID, value);
	}

	public bool IsVibrationEnabled()
	{
		return useVibration;
	}
}
