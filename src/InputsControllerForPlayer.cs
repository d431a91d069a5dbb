/*
 * A settings panel for choosing which Rewired player to edit, choosing keyboard or gamepad for
 * that player, and listing remapping widgets for the user-assignable actions in category 0.
 * Setting playerId looks up the matching UserInput and Rewired player. The player setter then
 * saves the outgoing player's choice, reloads Rewired user data and enables the matching
 * controller maps. The keyboard/gamepad choice is stored per player under "CTYPE_" plus the
 * Rewired player id (1 gamepad, 0 keyboard, -1 never stored), and it is re-read by both
 * CreateGridsForAssignableButtons and SetupControllerMaps. Each widget reports back through
 * MappingResultInterface, so a swap can refresh the other action's widget.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Rewired;

public class InputsControllerForPlayer : MonoBehaviour, MappingResultInterface {

	#region Public members
	public UIOptionsSelector							playerSelector;
	public UILabel										playerLabel;

	public UIOptionsSelector							controllerTypeSelector;
	public UILabel										controllerTypeLabel;

	/// <summary>
	/// Only visible while the joystick type is selected; its value is pushed to the UserInput both
	/// on change and whenever the controller choice is saved.
	/// </summary>
	[SerializeField] protected UIToggle					vibrationToggle;

	[Tooltip("Prefab of the prompt UI to show warnings")]
	[SerializeField] protected PromptUI					promptPrefab;
	#endregion

	#region Protected members
	/// <summary>
	/// Starts at -1 so that the first assignment of 0 in OnEnable gets past the equality check and
	/// runs the setter.
	/// </summary>
	protected int										mPlayerId													= -1;
	protected Rewired.Player							mPlayer;
	/// <summary>
	/// UserInputManager ids are one higher than Rewired player ids, so Rewired player 0 maps to
	/// UserInput 1.
	/// </summary>
	protected UserInput									userInput;
	protected Rewired.Player							selectionPlayer;
	protected ControllerType							controllerType;
	/// <summary>
	/// Holds the axis widget made for a horizontal axis action until the next axis action, which is
	/// taken as its vertical half.
	/// </summary>
	protected UIMappingAxis								lastAxisButton;

	/// <summary>
	/// Every configured widget. UpdateGridValues compares its count with the number of assignable
	/// actions to decide between rebuilding and refreshing.
	/// </summary>
	protected List<UIMappingButton>						mappingButtons												= new List<UIMappingButton>();
	#endregion

	#region Public members
	public GameObject									mappingButtonPrefab;
	public GameObject									axisPrefab;
	public UIGrid										buttonsGrid;
	public UIOptionsScroller							mappingButtonsScroller;

	public UIControllerNavigable						menuController;
	public bool											showAxisForControllers										= true;
	#endregion

	#region Properties
	public int playerId {
		get {
			return mPlayerId;
		}
		set {
			if (mPlayerId == value) {
				return;
			}
			// The equality check runs before clamping. For example, with 4 players a value of 7 is
			// stored as 3, and setting 7 again clamps and reassigns 3.
			mPlayerId = Mathf.Clamp(value, 0, ReInput.players.allPlayerCount - 1);
			userInput = UserInputManager.instance.UserInputForID(mPlayerId+1);
			// Assigning the property runs the player setter, which saves, reloads user data and
			// sets up maps.
			player = ReInput.players.GetPlayer(playerId);
		}
	}
	public Player player {
		get {
			return mPlayer;
		}
		set {
			if (mPlayer == value) {
				return;
			}
			if (value == null) {
				return;
			}
			// This runs while mPlayer still holds the outgoing player, so the current
			// controllerType is saved under that player's id.
			SaveControllerForPlayer();

			mPlayer	= value;

			if (ReInput.userDataStore != null) {
				ReInput.userDataStore.Load();
			}
				
			if (playerLabel != null) {
				// Shows the one-based player number, e.g. Rewired player 0 shows as "PLAYER 1".
				playerLabel.text = string.Format("{0} {1}", Localization.Get("PLAYER"), playerId+1);
			}
			SetupControllerMaps ();
		}
	}
	#endregion

	#region Behaviour
	void OnEnable () {
		if (playerSelector != null) {
			playerSelector.numberOfOptions	= ReInput.players.allPlayerCount-1;
			// Each subscription made here is removed in OnDisable.
			playerSelector.selectedListeners+= OnPlayerChanged;
		}

		if (controllerTypeSelector != null) {
			controllerTypeSelector.endReachedListeners += OnControllerTypeReachedEnd;
		}

		if (vibrationToggle != null) {
			EventDelegate.Add(vibrationToggle.onChange, OnVibrationToggleChanged);
		}
			
		selectionPlayer				= Rewired.ReInput.players.GetPlayer(0);
		// The setter only acts if the stored id is not already 0, so re-enabling on player 0 keeps
		// the same player and goes straight to CreateLayout.
		playerId					= 0;
		CreateLayout ();
	}

	void OnDisable () {
		if (ReInput.userDataStore != null) {
			// Persists any remapping done while the panel was open.
			ReInput.userDataStore.Save();
		}

		if (playerSelector != null) {
			playerSelector.selectedListeners -= OnPlayerChanged;
		}

		if (controllerTypeSelector != null) {
			controllerTypeSelector.endReachedListeners -= OnControllerTypeReachedEnd;
		}
			
		if (vibrationToggle != null) {
			EventDelegate.Remove(vibrationToggle.onChange, OnVibrationToggleChanged);
		}

		if (UserInputManager.instance != null) {
			UserInputManager.instance.UpdateInputsStatus();
		}
	}
	#endregion

	#region Layout
	public void CreateLayout(){
		
		CreateGridsForAssignableButtons();
	}

	/// <summary>
	/// Reads the stored choice and uses gamepad only if the value is 1 and the joystick is not
	/// reported as disconnected. The selector gets 1 + 0 or 1 options, so it offers keyboard alone
	/// or keyboard plus gamepad. The maps are then set up, and the grid is filled.
	/// </summary>
	protected void CreateGridsForAssignableButtons(){
		if (ReInput.players == null || player == null) {
			return;
		}

		if (controllerTypeSelector != null) {
			int currentValue	= BasePlayerPrefs<CustomPlayerPrefs>.GetInt("CTYPE_" + player.id.ToString(), -1);
			bool useGamepad		= (currentValue == 1);
			if (userInput != null) {
				useGamepad		= useGamepad && !userInput.joystickDisconnected;
			}
			controllerType		= useGamepad ? ControllerType.Joystick : ControllerType.Keyboard;

			// Removing the handler before adding it back keeps exactly one subscription however
			// often this runs, and keeps the handler detached while the option count and index are
			// changed.
			controllerTypeSelector.selectedListeners -= OnControllerTypeChanged;
			int controllers		= ControllersAvailableForPlayer(player);
			int numberOfOptions = 1 + controllers;
			if (numberOfOptions != controllerTypeSelector.numberOfOptions) {
				controllerTypeSelector.numberOfOptions	= numberOfOptions;
				// An unset value of -1 with two options becomes index 0, which is keyboard.
				controllerTypeSelector.currentIndex		= Mathf.Clamp(currentValue, 0, numberOfOptions - 1);
			}
			controllerTypeSelector.selectedListeners += OnControllerTypeChanged;

			string controllerText	= controllerType == ControllerType.Keyboard ? "KEYBOARD" : "GAMEPAD";
			if (controllers <= 0) {
				controllerType		= ControllerType.Keyboard;
			} else {
				int controllerID	= UserInputManager.AvailableControllerIdForPlayer(player);
				userInput.AddController(controllerType, controllerID);
			}

			if (controllerTypeLabel != null) {
				controllerTypeLabel.text = Localization.Get(controllerText);
			}
			if (vibrationToggle != null) {
				vibrationToggle.gameObject.SetActive (controllerType == ControllerType.Joystick);
				// Shows false when there is no UserInput.
				vibrationToggle.value = userInput != null && userInput.IsVibrationEnabled ();
			}
		}

		SetupControllerMaps ();
		PopulateGridWithPlayer(buttonsGrid, player);

	}

	protected void PopulateGridWithPlayer(UIGrid grid, Player player){

		if (grid == null || player == null) {
			return;
		}

		UpdateGridValues (grid);
	}

	/// <summary>
	/// Counts the assignable actions first. If the count differs from mappingButtons, every grid
	/// child is destroyed and the widgets are rebuilt; otherwise the existing widgets are
	/// refreshed. Because an axis widget is configured once for its horizontal action and again for
	/// its vertical action, it appears twice in mappingButtons. For example, actions MoveH, MoveV
	/// and Jump give 3 actions and 3 list entries: the axis widget twice and one button.
	/// </summary>
	protected void UpdateGridValues(UIGrid grid){
		
		List<Transform> childList	= null;
		IEnumerator<InputAction> iterator = ReInput.mapping.UserAssignableActionsInCategory(0, true).GetEnumerator();
		int currentIndex			= 0;
		
		while(iterator.MoveNext()) {
			currentIndex++;
		}
			
		if(currentIndex != mappingButtons.Count) {
			childList				= grid.GetChildList ();
			for (int i = 0; i < childList.Count; i++) {
				grid.RemoveChild (childList [i]);
				// Destroyed at once rather than at the end of the frame, so the grid holds only
				// the new children when it is repositioned.
				DestroyImmediate (childList [i].gameObject);
			}
			mappingButtons.Clear ();

			iterator				= ReInput.mapping.UserAssignableActionsInCategory(0, true).GetEnumerator();
			while(iterator.MoveNext()) {
				InputAction action		= iterator.Current;

				if (action.type == InputActionType.Axis) {
					if (InputMappings.IsHorizontalAxis (action.id)) {
						lastAxisButton = CreateInputForAxis (player, action, grid, controllerType);
					} else if (lastAxisButton != null) {
						ConfigureAxisButton (lastAxisButton, lastAxisButton.inputHorizontalAction, action);
						// Cleared so that a further vertical axis action without a new horizontal
						// one is not paired with this widget.
						lastAxisButton = null;
					}
				} else if (action.type == InputActionType.Button) {
					CreateAssignableButton (player, action, grid, controllerType);
				}
			}

			grid.repositionNow	= true;

		} else {
			// Update
			for (int i = 0; i < mappingButtons.Count; i++) {
				mappingButtons [i].UpdateUI ();
			}
		}

		if (mappingButtonsScroller != null) {
			mappingButtonsScroller.UpdateInteractablesPosition ();
		}
		// Widgets may have been replaced, so the navigable menu must collect its interactables
		// again.
		menuController.FetchInteractableComponents ();
	}

	protected void CreateAssignableButton(Player player, InputAction action, UIGrid grid, ControllerType controllerType){
		GameObject buttonObject = GARNOVO.GameObjectUtils.Instantiate (mappingButtonPrefab);
		if (buttonObject == null) {
			return;
		}
		// ConfigureButton takes its controller type and player from this component's fields, not
		// from the parameters of this method.
		ConfigureButton (buttonObject.GetComponent<UIMappingButton>(), action);		
		buttonObject.transform.parent = grid.transform;
		buttonObject.transform.localScale = GARNOVO.Math.Constants.V3_ONE;
	}
		
	protected void ConfigureButton(UIMappingButton button, InputAction action) {
		if (button == null) {
			return;
		}
		button.controllerType	= controllerType;
		button.player			= player;
		button.inputAction		= action;
		button.menuController	= menuController;
		button.Initialize ();
		button.resultDelegate	= this;
		// Initialize runs before resultDelegate is assigned. Each call appends to the list, even
		// for a widget that is already in it.
		mappingButtons.Add (button);
	}

	protected UIMappingAxis CreateInputForAxis(Player player, InputAction action, UIGrid grid, ControllerType controllerType){
		// When the axis widget is hidden, this returns null, so the vertical half that follows
		// finds no lastAxisButton and is skipped.
		if (!showAxisForControllers && controllerType == ControllerType.Joystick) {
			return null;
		}

		GameObject buttonObject = GARNOVO.GameObjectUtils.Instantiate (axisPrefab);
		if (buttonObject == null) {
			return null;
		}

		UIMappingAxis axisButton		= buttonObject.GetComponent<UIMappingAxis> ();
		ConfigureAxisButton (axisButton, action, null);		
		buttonObject.transform.parent	= grid.transform;
		buttonObject.transform.localScale = GARNOVO.Math.Constants.V3_ONE;
		return axisButton;
	}

	/// <summary>
	/// Called with a null vertical action when the widget is created, and again with both actions
	/// when the vertical action arrives. Each call registers the widget through ConfigureButton and
	/// runs Initialize once more.
	/// </summary>
	protected void ConfigureAxisButton(UIMappingButton button, InputAction horizontalAction, InputAction verticalAction) {
		if (button == null) {
			return;
		}
		ConfigureButton (button, horizontalAction);

		UIMappingAxis axisButton		= button as UIMappingAxis;
		if (axisButton == null) {
			return;
		}
		
		axisButton.inputHorizontalAction= horizontalAction;
		axisButton.inputVerticalAction	= verticalAction;
		button.Initialize ();
	}
	#endregion

	#region Actions
	protected void OnControllerTypeChanged(UIOptionsSelector selector, int current) {
		// Index 0 is keyboard, and any other index is gamepad.
		controllerType = (current == 0) ? ControllerType.Keyboard : ControllerType.Joystick;

		// Saving first matters because CreateLayout and SetupControllerMaps re-read the stored
		// value. They may fall back to keyboard when no joystick is available, and the second save
		// stores that outcome.
		SaveControllerForPlayer ();
		CreateLayout ();
		SetupControllerMaps();
		SaveControllerForPlayer ();

		PopulateGridWithPlayer(buttonsGrid, player);
	}

	public void OnVibrationToggleChanged(){
		if (userInput != null && vibrationToggle != null) {
			userInput.SetVibrationEnabled (vibrationToggle.value);
		}
	}

	/// <summary>
	/// Only warns when the gamepad is requested and no controller is available; it does not change
	/// the selection itself.
	/// </summary>
	protected void OnControllerTypeReachedEnd(UIOptionsSelector selector, int nextSelection) {
		ControllerType newControllerType = (nextSelection == 0) ? ControllerType.Keyboard : ControllerType.Joystick;

		if (newControllerType == ControllerType.Joystick && ControllersAvailableForPlayer(player) == 0) {
			GameObject promptObject = UIStack.instance.PromptUI (promptPrefab);
			if (promptObject == null) {
				return;
			}
			PromptUI prompt = promptObject.GetComponent<PromptUI> ();
			if (prompt != null) {
				prompt.ShowMessage (Localization.Get ("CONTROLS_CONTROLLER_NOT_AVAILABLE"));
				prompt.closeOnAnyAction = true;
			}
		}
	}

	protected void SaveControllerForPlayer(){

		if (player == null) {
			return;
		}

		int current = (controllerType == ControllerType.Joystick) ? 1 : 0;

		// A local lookup by player.id + 1 that hides the field of the same name.
		UserInput userInput = UserInputManager.instance.UserInputForID (player.id+1);
		if (userInput != null) {
			if (vibrationToggle != null) {
				userInput.SetVibrationEnabled (vibrationToggle.value);
			}
			userInput.UpdateControllerStatus ();
		}

		BasePlayerPrefs<CustomPlayerPrefs>.SetInt ("CTYPE_" + player.id.ToString (), current);
		BasePlayerPrefs<CustomPlayerPrefs>.Save ();
	}

	protected void OnPlayerChanged(UIOptionsSelector selector, int current) {
		if (ReInput.userDataStore != null) {
			ReInput.userDataStore.Save();
		}

		// Clamped here to allPlayerCount, and then clamped again by the playerId setter to
		// allPlayerCount - 1. For example, 5 with 4 players becomes 4 here and 3 in the setter.
		playerId			= Mathf.Clamp (current, 0, ReInput.players.allPlayerCount);
		CreateLayout ();
	}

	/// <summary>
	/// Decides the final controller type. For keyboard, the layout is 0 while nothing is stored and
	/// 1 + player id otherwise, e.g. layout 2 for player 1. For gamepad, it falls back to keyboard
	/// when no controller id is available. The loop then enables every category-1 map. On keyboard
	/// it removes joystick controllers from the UserInput; otherwise it enables maps whose layout
	/// matches.
	/// </summary>
	protected void SetupControllerMaps () {

		int currentValue	= BasePlayerPrefs<CustomPlayerPrefs>.GetInt("CTYPE_" + player.id.ToString(), -1);
		bool useGamepad		= currentValue == 1;
		if (userInput != null) {
			useGamepad		= useGamepad && !userInput.joystickDisconnected;
		}
		controllerType		= useGamepad ? ControllerType.Joystick : ControllerType.Keyboard;
		int controllerID	= 0;
		int layoutId		= 0;
		if (controllerType == ControllerType.Keyboard) {
			if (currentValue != -1) {
				layoutId	= 1 + player.id;
			}
		} else {
			controllerID	= UserInputManager.AvailableControllerIdForPlayer (player);
			if (controllerID == -1) {
				controllerType = ControllerType.Keyboard;
			}
		}

		// A first pick of the map to enable; the loop below replaces it with any map whose layout
		// matches.
		ControllerMap currentMap	= player.controllers.maps.GetMap(controllerType, controllerID, 0, playerId+1);
		IEnumerator<ControllerMap> iterator = player.controllers.maps.GetAllMaps().GetEnumerator();
		ControllerMap firstMap		= null;
		while(iterator.MoveNext()) {
			ControllerMap map		= iterator.Current;
			if (map.categoryId == 1) {
				map.enabled = true; 
				continue;
			}
			
			if (firstMap == null	&& map.controllerType == ControllerType.Keyboard	) { firstMap = map; }
			// With nothing stored, the first joystick map switches this call to gamepad. Only the
			// local value changes here; it is saved only when SaveControllerForPlayer later runs.
			if (currentValue == -1	&& map.controllerType == ControllerType.Joystick	) { currentValue = 1; controllerType = ControllerType.Joystick; map.enabled = true; }

			if (controllerType == ControllerType.Keyboard && map.controllerType == ControllerType.Joystick) {
				if (userInput != null) {
					userInput.RemoveController (map.controllerType, map.controllerId);
				}
			} else if (map.layoutId == layoutId) {
				currentMap			= map;
				map.enabled 		= true;
			}
		}

		// Widgets that already exist take the final type and player without being rebuilt.
		for (int i = 0; i < mappingButtons.Count; i++) {
			UIMappingButton button = mappingButtons [i];
			if (button == null) {
				continue;
			}
			button.controllerType	= controllerType;
			button.player			= player;
		}

		if (controllerTypeLabel != null) {
			string controllerText	= controllerType == ControllerType.Keyboard ? "KEYBOARD" : "GAMEPAD";
			controllerTypeLabel.text = Localization.Get(controllerText);
		}
        if (currentMap != null)
        {
            currentMap.enabled = true;
        }
    }

	/// <summary>
	/// Returns either 0 or 1, depending on whether UserInputManager can find a controller id for
	/// the player.
	/// </summary>
	protected int ControllersAvailableForPlayer(Player player){
		int controllerID = UserInputManager.AvailableControllerIdForPlayer (player);
		if (controllerID == -1) {
			return 0;
		}
		return 1;
	}

    public void RestoreToDefaultsForCurrentPlayer() {
        if(player == null) {
            return;
        }
        RestoreToDefaults(player);
    }

    public void RestoreToDefaults(Rewired.Player player_)
	{
        if (player_ == null) {
            return;
        }
		
		// Reset the controller maps on both controllers of the current player being looked at
		player_.controllers.maps.LoadDefaultMaps(ControllerType.Joystick);
		player_.controllers.maps.LoadDefaultMaps(ControllerType.Keyboard);
		
		// Emptying the list makes the count differ from the action count (whenever there is at
		// least one action), so the grid is rebuilt.
		mappingButtons.Clear ();
		// Forces index 0, so after a restore the player is saved as keyboard.
		OnControllerTypeChanged (controllerTypeSelector, 0);
	}

	public void OnMappingDone(UIMappingButton button) {

	}

	/// <summary>
	/// Refreshes only the first widget bound to the other action, because its binding changed when
	/// this mapping swapped with it.
	/// </summary>
	public void OnMappingSwap(UIMappingButton button_, int otherActionId) {
		for (int i = 0; i < mappingButtons.Count; i++) {
			UIMappingButton button = mappingButtons[i];
			if (button.actionId == otherActionId) {
				button.UpdateUI ();
				break;
			}
		}
	}
	#endregion
}
