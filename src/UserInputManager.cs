/*
 * Keeps one persistent manager of per-player UserInput objects built on Rewired, loaded from a
 * Resources prefab on first access. UserInputForID finds or creates inputs, while
 * SubscribeUserInput and UnsubscribeUserInput maintain the list and its cached array copy, which
 * queries and bulk toggles iterate, and notify inputSubscribedListeners. Once Rewired is ready,
 * Start ties the default UI input to Rewired's system player. Static helpers choose a joystick for
 * a player, preferring one already assigned to it, with the keyboard as fallback.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;


public class UserInputManager : MonoBehaviour
{
    public delegate void UserInputEvent(UserInput userInput, bool wasSubscribed);

    protected static UserInputManager mInstance;

    public UserInputManager.UserInputEvent inputSubscribedListeners;


    /// <summary>
    /// Static and overwritten in Start with the system player's id; 1 applies until then.
    /// </summary>
    public static int DEFAULT_UI_PLAYER_ID  = 1;

    public InputManager inputManagerPrefab;

    public const string CONTROLLER_TYPE_PREFIX = "CTYPE_";

    public const float CLICK_TIME = 0.2f;

    public UserInput[] inputsArray
    {
        get
        {
            return mInputsArray;
        }
        protected set
        {
            mInputsArray = value;
        }
    }

    public UserInput userInputPrefab;
    public UserInput defaultUserInputPrefab;

    /// <summary>
    /// The list is the source of truth; mInputsArray is rebuilt from it after each change.
    /// </summary>
    protected List<UserInput> inputs = new List<UserInput>();
    protected UserInput[] mInputsArray = new UserInput[0];

    protected UserInput defaultUserInput;

    protected bool useUIControls = false;

    [Tooltip("Creates this number of inputs from the userInputPrefab")]
    [SerializeField]
    protected int initialNumberOfPlayers = 2;


    /// <summary>
    /// Instantiates the Resources prefab when no instance exists; mInstance then comes from the
    /// copy's component.
    /// </summary>
    public static UserInputManager instance
    {
        get
        {
            if (mInstance == null)
            {
                GameObject newInstance = GameObject.Instantiate(Resources.Load("UserInputManager")) as GameObject;
                if (newInstance != null)
                    mInstance = newInstance.GetComponent<UserInputManager>();
            }

            return mInstance;
        }
        protected set
        {
            mInstance = value;
        }
    }

    /// <summary>
    /// Checks for a manager without creating one.
    /// </summary>
    public static bool instanceAvailable
    {
        get
        {
            return (mInstance != null);
        }
    }


    /// <summary>
    /// The first instance persists across scenes and creates Rewired's InputManager if needed;
    /// later duplicates remove only this component, not their GameObject.
    /// </summary>
    void Awake()
    {
        if (mInstance == null)
        {
            mInstance = this;

            DontDestroyOnLoad(gameObject);

            //Instantiate a InputManager
            if (!ReInput.isReady)
            {
                GARNOVO.GameObjectUtils.Instantiate(inputManagerPrefab.gameObject, true, null);
            }
        }
        else if (mInstance != this)
        {
            Destroy(this);
            return;
        }
    }

    // Use this for initialization
    void Start()
    {        
        if (ReInput.isReady)
        {            
            // A default input created under the old ID is moved to the system player's ID.
            DEFAULT_UI_PLAYER_ID = ReInput.players.SystemPlayer.id;

            if (defaultUserInput != null)
            {
                defaultUserInput.playerID = DEFAULT_UI_PLAYER_ID;
            }
        }
        
        //Make sure we always get the default User Input
        UserInputForID(DEFAULT_UI_PLAYER_ID);

        //Create input objects from the prefab
        for (int i = 0; i < initialNumberOfPlayers; i++)
        {
            // Player IDs start at 1: two players give IDs 1 and 2; an ID equal to the default UI
            // ID returns the default input.
            UserInputForID(i+1);
        }
    }

    void OnDestroy()
    {
        if (mInstance == this)
            mInstance = null;
    }

    /// <summary>
    /// Goes through instance, so subscribing can create the manager; duplicates are ignored without
    /// notification.
    /// </summary>
    public static void SubscribeUserInput(UserInput input)
    {
        List<UserInput> inputs_ = instance.inputs;
        if (inputs_.Contains(input))
        {
            return;
        }

        inputs_.Add(input);
        instance.inputsArray = inputs_.ToArray();

        if (instance.inputSubscribedListeners != null)
        {
            instance.inputSubscribedListeners(input, true);
        }
    }

    /// <summary>
    /// Returns early when no manager exists rather than creating one.
    /// </summary>
    public static void UnsubscribeUserInput(UserInput input)
    {
        if (mInstance == null)
            return;

        List<UserInput> inputs_ = instance.inputs;
        if (!inputs_.Contains(input))
        {
            return;
        }

        inputs_.Remove(input);
        instance.inputsArray = inputs_.ToArray();

        if (instance.inputSubscribedListeners != null)
        {
            instance.inputSubscribedListeners(input, false);
        }
    }

    /// <summary>
    /// Decrementing i after RemoveAt rechecks the element shifted into slot i; listeners aren't
    /// notified here.
    /// </summary>
    public static void UnsubscribeAllUserInputsForPlayer(int playerID)
    {
        if (mInstance == null)
            return;

        List<UserInput> inputs_ = instance.inputs;
        for (int i = 0; i < inputs_.Count; i++)
        {
            UserInput input = inputs_[i];
            if (input.playerID == playerID)
            {   
                inputs_.RemoveAt(i);
                i--;
            }
        }
        instance.inputsArray = inputs_.ToArray();
    }

    /// <summary>
    /// Only inputs already in inputsArray are updated; inputs created later copy the flag in
    /// UserInputForID.
    /// </summary>
    public void LoadUIControls(bool load)
    {
        useUIControls = load;
        for (int i = 0; i < inputsArray.Length; i++)
        {
            UserInput input = inputsArray[i];            
            input.useUIControls = useUIControls;
        }
    }

    /// <summary>
    /// Order: -1 gives null, then the cached default input, then inputsArray; otherwise a new input
    /// is instantiated under this transform, with defaultUserInputPrefab for the default UI ID. It
    /// isn't added to the list here.
    /// </summary>
    public UserInput UserInputForID(int playerID, bool createIfNotFound = true)
    {
        if (playerID == -1)
        {
            return null;
        }

        if (playerID == DEFAULT_UI_PLAYER_ID && defaultUserInput != null)
        {
            return defaultUserInput;
        }

        //Find the corresponding user input in the user inputs array
        for (int i = 0; i < inputsArray.Length; i++)
        {
            UserInput input = inputsArray[i];
            if (input.playerID == playerID)
            {
                //Found it!
                return input;
            }
        }

        //Otherwise, create one on the fly
        if (createIfNotFound && userInputPrefab != null)
        {
            UserInput prefab = userInputPrefab;
            if (playerID == DEFAULT_UI_PLAYER_ID)
            {
                prefab = defaultUserInputPrefab;
            }

            UserInput input = GARNOVO.GameObjectUtils.Instantiate<UserInput>(prefab.gameObject, true, transform);

            if (input == null)
            {
                return null;
            }
            input.playerID = playerID;

            input.useUIControls = useUIControls;

            if (playerID == DEFAULT_UI_PLAYER_ID)
            {
                defaultUserInput = input;
                defaultUserInput.isDefaultUser = true;
            }

            return input;
        }

        return null;
    }

    /// <summary>
    /// The lowest playerID wins ties: IDs 2, 1, 3 with key times 5, 5, 3 pick ID 1, since the
    /// second pass replaces only on a strictly later time.
    /// </summary>
    public UserInput LastInputUsed()
    {
        if (inputsArray.Length == 0)
        {
            return null;
        }

        UserInput lastInput = inputsArray[0];

        //First check the player IDs (the lowers the better)
        for (int i = 1; i < inputsArray.Length; i++)
        {
            if (lastInput.playerID > inputsArray[i].playerID)
            {
                lastInput = inputsArray[i];
            }
        }

        //Then check the last time the user pressed a key
        for (int i = 0; i < inputsArray.Length; i++)
        {            
            if (lastInput.lastKeyInputTime < inputsArray[i].lastKeyInputTime)
            {
                lastInput = inputsArray[i];
            }
        }

        return lastInput;
    }

    public UserInput DefaultUIUserInput()
    {
        return UserInputForID(DEFAULT_UI_PLAYER_ID);
    }

    /// <summary>
    /// Pausing forces UI controls on every listed input; unpausing restores the manager-wide
    /// setting.
    /// </summary>
    public void OnGamePaused(bool paused)
    {
        for (int i = 0; i < inputsArray.Length; i++)
        {
            UserInput input = inputsArray[i];            
            input.useUIControls = paused || useUIControls;
        }
    }
    /// <summary>
    /// Touches only inputs whose useUIControls equals uiInputs, and never the default user.
    /// </summary>
    public void EnableUserInputs(bool uiInputs = false)
    {
        for (int i = 0; i < inputsArray.Length; i++)
        {
            UserInput input = inputsArray[i];
            if (input.useUIControls == uiInputs)
            {            
                if (!input.isDefaultUser)
                {
                    input.enabled = true;
                }
            }
        }
    }

    public void DisableUserInputs(bool uiInputs = false)
    {
        for (int i = 0; i < inputsArray.Length; i++)
        {
            UserInput input = inputsArray[i];            
            if (input.useUIControls == uiInputs)
            {            
                if (!input.isDefaultUser)
                {
                    input.enabled = false;
                }
            }
        }
    }

    public void UpdateInputsStatus()
    {
        for (int i = 0; i < inputsArray.Length; i++)
        {
            UserInput input = inputsArray[i];            
            input.UpdateControllerStatus();
        }
    }

    /// <summary>
    /// Returns the first joystick already assigned to the player; otherwise the first unassigned or
    /// held only by the system player; -1 when none.
    /// </summary>
    public static int AvailableControllerIdForPlayer(Player player)
    {        
        if (player == null)
        {
            return -1;
        }


        Controller[] controllers = ReInput.controllers.GetControllers(ControllerType.Joystick);
        if (controllers == null)
        {
            return -1;
        }


        int result = -1;
        for (int i = 0; i < controllers.Length; i++)
        {
            Controller c = controllers[i];
            if (ReInput.controllers.IsControllerAssignedToPlayer(c.type, c.id, player.id))          
            {
                return c.id;
            }
            
            // Keeps only the first candidate, but the loop continues in case a later joystick
            // belongs to this player.
            if (result == -1)
            {                
                if (!ReInput.controllers.IsControllerAssigned(c.type, c.id))
                {
                    result = c.id;
                }
                else if (IsControllerAssignedToSystemPlayerOnly(c))
                {
                    result = c.id;
                }
            }
        }

        return result;
    }

    public static int AvailableControllerIdForPlayerId(int playerID)
    {
        // Subtracts one from playerID before the Rewired lookup.
        return AvailableControllerIdForPlayer(ReInput.players.GetPlayer(playerID-1));
    }

    public static Controller AvailableControllerForPlayer(Player player)
    {
        return ReInput.controllers.GetController(ControllerType.Joystick, AvailableControllerIdForPlayer(player));
    }

    public static Controller AvailableControllerForPlayerId(int playerID)
    {
        return ReInput.controllers.GetController(ControllerType.Joystick, AvailableControllerIdForPlayerId(playerID));
    }

    /// <summary>
    /// Falls back to the keyboard when no joystick is free; returns null when no UserInput exists
    /// for the ID.
    /// </summary>
    public static Controller DefaultControllerForPlayerId(int playerID, bool assignController = true)
    {
        UserInput input = instance.UserInputForID(playerID);        
        if (input == null)
        {
            return null;
        }

        Controller controller = UserInputManager.AvailableControllerForPlayerId(playerID);
        if (controller == null)
        {
            controller = ReInput.controllers.Keyboard;            
        }

        if (controller != null && assignController)
            input.AddController(controller.type, controller.id);
        
        return controller;
    }

    /// <summary>
    /// GetPlayers(false) leaves out the system player, so true means the system player holds the
    /// controller and no regular player has it.
    /// </summary>
    public static bool IsControllerAssignedToSystemPlayerOnly(Controller controller)
    {
        if (controller == null)
        {
            return false;
        }


        Player systemPlayer = ReInput.players.GetSystemPlayer();
        IList<Player> players = ReInput.players.GetPlayers(false);

        if (!systemPlayer.controllers.ContainsController(controller))
        {
            return false;
        }

        for (int i = 0; i < players.Count; i++)
        {
            Player p = players[i];
            if (ReInput.controllers.IsControllerAssignedToPlayer(controller.type, controller.id, p.id))          
            {
                return false;
            }
        }

        return true;
    }
}
