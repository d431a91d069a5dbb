using System;
using System.Collections.Generic;
using UnityEngine;
using GARNOVO.UI;
using FMODUnity;
using GARNOVO.FMODExtensions;
using ModestTree;
using AdvancedInspector;

/// <summary>
/// Menu navigation for one player: turns directional input, keys and mouse events into selection,
/// submit and back, and can hand selection and interaction over to another controller acting as
/// delegate.
/// </summary>
public class UIControllerNavigable : MonoBehaviour, UINavigationSelectorInterface, UINavigationInteractionInterface
{
    /// <summary>
    /// Enum representing the type of interaction allowed in a controller.
    /// </summary>
    [System.Flags]
    public enum InteractionType
    {
        /// Horizontal interaction (left/right)
        Horizontal = 1,
        /// Vertical interaction (up/down)
        Vertical = 2,
        /// <summary>
        /// Submit and Back gate the confirm and cancel actions.
        /// </summary>
        Submit = 4,
        Back = 8
    };

    public delegate void SelectEvent(UIControllerNavigable controller_, UIInteractableComponent newSelection, UIInteractableComponent previous);

    /// <summary>
    /// Var holding every registered UIControllerNavigable having a valid userInput set up, 
    /// being indexed by the UserInput instance.
    /// Useful when we need to change a given input (eg: switching between keyboard and controller input)
    /// </summary>
    protected static Dictionary<UserInput, UIControllerNavigable> inputsToControllers = new Dictionary<UserInput, UIControllerNavigable>(2);

    /// <summary>
    /// Returns the Navigable Controller corresponding to the specified user input.
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public static UIControllerNavigable GetControllerForInput(UserInput input)
    {
        if (input == null) return null;

        if (inputsToControllers.ContainsKey(input))
        {
            return inputsToControllers[input];
        }

        return null;
    }

    /// <summary>
    /// Var indicating whether this controller is currently allowed to interact with UI or not.
    /// </summary>
    public bool allowInteraction = false;

    /// <summary>
    /// When set, focusing pauses the game and dismissal resumes it.
    /// </summary>
    [SerializeField]
    protected bool shouldPauseGame;

    /// <summary>
    /// Flag indicating whether interaction should be blocked while this controller is active or not.
    /// </summary>
    protected bool mStopInteraction = false;
    /// <summary>
    /// Variable holding this controller's user input.
    /// </summary>
    protected UserInput mUserInput;
    /// <summary>
    /// Var holding the currently selected interactable component.
    /// </summary>
    protected UIInteractableComponent mSelected;
    /// <summary>
    /// Flag indicating whether this controller accepts click inputs yet or not.
    /// This is done to avoid accidental clicks when e.g. the event that caused the 
    /// change of controller is the same click that confirmed the selection.
    /// </summary>
    protected bool canClick = false;
    /// <summary>
    /// Seconds control for the input check.
    /// </summary>
    protected float secondsToEnableClick = 0;

    [Tooltip("Played when a new object is selected")]
    [FMODUnity.EventRef]
    public string selectAudio;

    public FMOD.Studio.EventInstance selectEvent;

    [Tooltip("Played when the current option is clicked")]
    [FMODUnity.EventRef]
    public string clickAudio;

    public FMOD.Studio.EventInstance clickEvent;

    [Tooltip("Played when the controller is dismissed")]
    [FMODUnity.EventRef]
    public string dismissAudio;

    public FMOD.Studio.EventInstance dismissEvent;

    [Tooltip("Played when the controller appears")]
    [FMODUnity.EventRef]
    public string focusAudio;

    public FMOD.Studio.EventInstance focusEvent;

    /// <summary>
    /// Creates the FMOD.Studio.EventInstance for each of the configured audio events.
    /// </summary>
    private void Awake()
    {
        // Map our audio events
        clickEvent = FMODHelper.InstanceFromEvent(clickAudio);
        // Instances are created once here and released in OnDestroy.
        selectEvent = FMODHelper.InstanceFromEvent(selectAudio);
        dismissEvent = FMODHelper.InstanceFromEvent(dismissAudio);
        focusEvent = FMODHelper.InstanceFromEvent(focusAudio);
    }

    #region Properties of UINavigationSelectorInterface and UINavigationInteractionInterface

    /// <summary>
    /// Property to set the controller to allow interaction
    /// </summary>
    public bool stopInteraction
    {
        // Any change also blocks clicks until the click delay runs out again.
        set
        {
            mStopInteraction = value;
            canClick = false;
        }
        get
        {
            return mStopInteraction;
        }
    }

    /// <summary>
    /// Property to set a new user input
    /// </summary>
    public UserInput userInput
    {
        set
        {
            // Unsubscribing before switching keeps the old input from calling back into this
            // controller.
            if (mUserInput == value) return;

            if (mUserInput != null)
            {
                mUserInput.keyListeners -= OnKeyEvent;
            }

            mUserInput = value;

            if (mUserInput != null)
            {
                ///	Subscribe to key events
                mUserInput.keyListeners += OnKeyEvent;
            }

            // A null input is not registered, so its old entry in the map stays in place.
            SetAsCurrentController();
        }
        get
        {
            return mUserInput;
        }
    }

    /// <summary>
    /// Property for setting a new current object
    /// </summary>
    public UIInteractableComponent selected
    {
        set
        {
            if (mSelected == value) return;
            // Selection on an inactive hierarchy is ignored, so callers cannot rely on it taking
            // effect.
            if (!gameObject.activeInHierarchy) return;

            // The old item is deselected before the new one is marked, so the two are never
            // selected at once.
            if (mSelected != null) mSelected.SetSelected(false);

            UIInteractableComponent lastSelection = mSelected;
            mSelected = value;

            if (mSelected != null)
            {
                if (selectEvent != null) selectEvent.start();
                mSelected.SetSelected(true);

                UINavigationSelectorInterface item = mSelected as UINavigationSelectorInterface;
                // A selected item that navigates by itself takes over navigation as the selector
                // delegate.
                if (item != null) selectorDelegate = item;
            }

            // The selectors fetched with the interactables take or release navigation as the
            // selection moves onto or off them.
            foreach (UINavigationSelectorInterface selector in selectorInterfaces)
            {
                if (!(selector is UIControllerNavigable)) selector.OnItemSelected(this, value);
            }

            if (selectionListeners != null) selectionListeners(this, value, lastSelection);
        }
        get
        {
            return mSelected;
        }
    }

    protected UINavigationSelectorInterface mSelectorDelegate;
    public UINavigationSelectorInterface selectorDelegate
    {
        set
        {
            if (mSelectorDelegate == value) return;

            mSelectorDelegate = value;

            if (mSelectorDelegate != null)
            {
                // The new delegate may propose a selection; it is applied only when the delegate
                // does not track selection itself.
                UIInteractableComponent newSelection = mSelectorDelegate.OnSelectorEnabled(selected, lastVectorDirection);
                if (!mSelectorDelegate.KeepTrackOfSelection()) selected = newSelection;
            }

            // Forces a reselect in LateUpdate.
            justEnabled = true;
        }

        get
        {
            return mSelectorDelegate;
        }
    }

    public UINavigationInteractionInterface interactionDelegate { set; get; }

    #endregion

    /// <summary>
    /// Property holding the last applied direction to this controller
    /// </summary>
    protected Directions lastDirection = Directions.None;
    /// <summary>
    /// Last vector direction set
    /// </summary>
    protected Vector3 lastVectorDirection;

    /// <summary>
    /// Property indicating the elapsed time from beginning. 
    /// If this value is greater than 0, elapse this amount before accepting user input.
    /// </summary>
    public float startInactiveTime = 0;
    /// <summary>
    /// The last controller that was active.
    /// </summary>
    protected UIControllerNavigable previousController;

    /// <summary>
    /// This controller index
    /// </summary>
    public int playerId;

    /// <summary>
    /// Should wait for the ending of a presentation before poping the UI?
    /// </summary>
    [Tooltip("Should wait for the ending of a presentation before poping the UI?")]
    public bool waitForPresentation = false;

    /// <summary>
    /// Animator to dismiss the UI. Optional
    /// </summary>
    [Tooltip("Animator to dismiss the UI. Optional")]
    public Animator animator;

    /// <summary>
    /// Helper for selecting the most proper candidate.
    /// </summary>
    protected SelectionHelper selectionHelper;

    /// <summary>
    /// Last hovered position by the mouse
    /// </summary>
    protected Vector2 lastHoveredPosition;

    public SelectEvent selectionListeners;

    /// <summary>
    /// Start method.
    /// </summary>
    virtual protected void Start()
    {
        // Going through the setter would return early because the value is unchanged, so the item
        // is marked directly.
        if (selected != null) mSelected.SetSelected(true);
    }

    #region MonoBehaviour Messages Loop

    /// <summary>
    /// OnEnable function.
    /// </summary>
    virtual protected void OnEnable()
    {
        // This controller is now active
        SetAsCurrentController();

        // Reset mouse selection
        lastHoveredPosition = UICamera.lastEventPosition;

        // Refresh the selection on the next late update
        justEnabled = true;

        // Input is cleared and bound again in Update through SetPlayerID, which refreshes the
        // click delay and the glyphs.
        userInput = null;

        // Select the proper time to activate input
        if (startInactiveTime > 0)
        {
            // A positive delay holds back directional input until that unscaled time.
            activateTime = Time.unscaledTime + startInactiveTime;
        }
        else
        {
            activateTime = -1;
        }

        if (allowInteraction && !stopInteraction)
        {
            FetchInteractableComponents();
        }

        // Paired with the removals in OnDisable, so a disabled controller does not handle camera
        // events.
        UICamera.onHover += OnCameraHoveredObject;
        UICamera.onClick += OnCameraClickObject;
    }

    /// <summary>
    /// OnDisable function.
    /// </summary>
    virtual protected void OnDisable()
    {
        userInput = null;
        UICamera.onHover -= OnCameraHoveredObject;
        UICamera.onClick -= OnCameraClickObject;
    }

    /// <summary>
    /// OnDestroy function responsible for releasing the current sound instances.
    /// </summary>
    void OnDestroy()
    {
        if (clickEvent != null)
        {
            clickEvent.release();
        }
        if (selectEvent != null)
        {
            selectEvent.release();
        }
        if (dismissEvent != null)
        {
            dismissEvent.release();
        }
        if (focusEvent != null)
        {
            focusEvent.release();
        }
    }

    #endregion

    /// <summary>
    /// Fixes this controller with the specified player id.
    /// </summary>
    /// <param name="playerID"></param>
    public void SetPlayerID(int playerID)
    {
        playerId = playerID;
        useDefaultUser = playerID == UserInputManager.DEFAULT_UI_PLAYER_ID;
        // Without an input for this id yet, Update binds it once there is one.
        userInput = UserInputManager.instance.UserInputForID(playerId);
        if (userInput == null) return;
        secondsToEnableClick = userInput.secondsForClick;
        canClick = false;

        InputGlyphNGUI[] glyphsChildren = GetComponentsInChildren<InputGlyphNGUI>();
        foreach (InputGlyphUI glyphUI in glyphsChildren)
        {
            // For the default UI user the glyphs show the player number shifted by one.
            glyphUI.playerID = useDefaultUser ? playerId + 1 : playerId;
            glyphUI.UpdateUI(InputMappings.GetInputCategoryForUserInput(userInput));
        }
    }

    /// <summary>
    /// Function responsible for mapping this controller to the dictionary.
    /// </summary>
    protected void SetAsCurrentController()
    {
        if (userInput != null)
        {
            if (inputsToControllers.ContainsKey(userInput))
            {
                inputsToControllers[userInput] = this;
            }
            else
            {
                inputsToControllers.Add(userInput, this);
            }
        }
    }


    /// <summary>
    /// Method responsible for handing this controller's selection and interaction over to an invoker's context.
    /// </summary>
    /// <param name="menuController">reference to the invoker: the controller whose context we're handling.</param>
    public void OnMenuControllerAcquiredControl(UIControllerNavigable menuController, UIInteractableComponent candidateSelected)
    {
        // Both delegates point at the invoking controller, so navigation and submit or cancel go
        // through it.
        if (menuController == null) return;
        interactionDelegate = menuController;
        selectorDelegate = menuController;

        if (candidateSelected != null)
        {
            // The current selection is remembered so OnMenuControllerReleasedControl can restore
            // it.
            lastSelected = selected;
            selected = candidateSelected;
        }

    }

    /// <summary>
    /// Method responsible for unsetting the input settings (particularly the userInput delegates associated 
    /// to this class being used elsewhere) set up by an invoker's context.
    /// </summary>
    /// <param name="menuController">reference to the invoker: the controller whose context we're handling.</param>
    public void OnMenuControllerReleasedControl(UIControllerNavigable menuController)
    {
        if (menuController == null) return;
        if (interactionDelegate == menuController)
        {
            interactionDelegate = null;
        }

        if (selectorDelegate == menuController)
        {
            // Read before the delegate is cleared, because afterwards it cannot be queried.
            bool willRestore = selectorDelegate.KeepTrackOfSelection();
            selectorDelegate = null;

            // Take back selection to the last object we were pointing at.
            if (willRestore && lastSelected != null)
            {
                selected = lastSelected;
            }
        }
    }

    /// <summary>
    /// Property responsible for forbidding mouse selection
    /// </summary>
    public void ForbidMouseSelection(bool allowIfClickedEmpty_ = true)
    {
        allowIfClickedEmpty = allowIfClickedEmpty_;
        mouseSelection = false;
    }

    /// <summary>
    /// Method responsible for re-enabling allowing for mouse selection in this controller.
    /// </summary>
    public void AllowMouseSelection()
    {
        mouseSelection = true;
    }

    /// <summary>
    /// Method responsible for fetching every UIInteractablecomponent in this controller's GameObject's hierarchy.
    /// If interactable components are found, this controller's selected var is fixed to the first one.
    /// </summary>
    public void FetchInteractableComponents()
    {
        // Selector interfaces include inactive children, but interactables only active ones.
        selectorInterfaces = gameObject.GetComponentsInChildren<UINavigationSelectorInterface>(true);
        UIInteractableComponent[] uiInteractables = gameObject.GetComponentsInChildren<UIInteractableComponent>(false);
        int N = uiInteractables.Length;

        lastDirection = Directions.None;

        if (selectionHelper == null)
        {
            // The helper and its list are created once and reused on every fetch.
            selectionHelper = new SelectionHelper(new List<UIInteractableComponent>(N));
        }

        List<UIInteractableComponent> candidates = selectionHelper.candidates;
        if (candidates == null)
        {
            candidates = new List<UIInteractableComponent>(N);
        }

        candidates.Clear();

        if (N > 0)
        {
            for (int i = 0; i < N; i++)
            {
                UIInteractableComponent cand = uiInteractables[i];
                // Skips this controller's own component and any item marked to be ignored.
                if (cand.transform != transform && !cand.ignoredByController)
                {
                    candidates.Add(cand);
                }
            }

            // The first candidate is selected only when nothing is selected and interaction is
            // allowed.
            if (selected == null && candidates.Count > 0)
            {
                if (allowInteraction && !stopInteraction)
                {
                    selected = candidates[0];
                }
            }
        }

        selectionHelper.UpdateCandidates(candidates);

        if (selectorDelegate != null)
        {
            selectorDelegate.FetchComponents();
        }
    }

    /// <summary>
    /// Drops the interactables under an object from navigation; a removed selection falls back to
    /// the first remaining candidate.
    /// </summary>
    public void RemoveInteractableComponentsFromObject(GameObject uiObject)
    {
        if (uiObject == null) return;

        if (selectionHelper == null) return;

        List<UIInteractableComponent> candidates = selectionHelper.candidates;

        if (candidates == null || candidates.Count == 0)
        {
            return;
        }

        UIInteractableComponent[] uiInteractables = uiObject.GetComponentsInChildren<UIInteractableComponent>(false);

        if (uiInteractables.Length > 0)
        {
            for (int i = 0; i < uiInteractables.Length; i++)
            {
                UIInteractableComponent cand = uiInteractables[i];

                if (candidates.Contains(cand))
                {
                    if (selected == cand)
                    {
                        selected = null;
                    }
                    candidates.Remove(cand);
                }

            }

            if (selected == null && candidates.Count > 0)
            {
                selected = candidates[0];
            }

        }

        selectionHelper.UpdateCandidates(candidates);
    }

    /// <summary>
    /// Counter for activating input listening.
    /// </summary>
    protected float activateTime = -1;

    void Update()
    {
        if (!allowInteraction || stopInteraction) return;

        // The click delay counts down in unscaled time, so it also runs while paused.
        if (!canClick)
        {
            secondsToEnableClick -= Time.unscaledDeltaTime;
            canClick = secondsToEnableClick <= 0;
        }

        if (userInput == null)
        {
            if (allowInteraction)
            {
                // The input is bound lazily each frame until one is available.
                SetPlayerID(useDefaultUser ? UserInputManager.DEFAULT_UI_PLAYER_ID : playerId);
            }

            if (userInput == null)
            {
                return;
            }

            SetAsCurrentController();
        }

        ///	Should wait for the specified time?
        if (activateTime > 0)
        {
            if (activateTime > Time.unscaledTime)
            {
                return;
            }
            else
            {
                activateTime = -1;
            }
        }

        // Runs every frame; repeated single steps are held back by the lastDirection check in
        // OnJoystickEvent.
        Vector3 direction = userInput.directionalInput;
        OnJoystickEvent(DirectionUtilities.VectorToDirection(direction), direction);
    }

    /// <summary>
    /// Field used for managing what to after having a new selector as delegate.
    /// </summary>
    protected bool justEnabled = true;

    /// <summary>
    /// Setting null and then the old value replays the selection (sound, highlight, listeners) once
    /// the frame's changes have settled.
    /// </summary>
    void LateUpdate()
    {
        if (justEnabled)
        {
            if (selected != null)
            {
                UIInteractableComponent lastSelected = selected;
                selected = null;
                selected = lastSelected;
            }
            justEnabled = false;
        }
    }

    /// <summary>
    /// Method called when this controller is pushed over.
    /// </summary>
    public void UIPushedOver()
    {
        // Hidden, not destroyed; RestoreFocus shows it again.
        gameObject.SetActive(false);
    }

    #region Methods for destroying this controller's currently attached UI

    /// <summary>
    /// Method called when we wanna set focus on this UI.
    /// </summary>
    public void SetFocus()
    {
        // The focus sound plays even when the object was already active.
        if (focusEvent != null) focusEvent.start();

        if (!gameObject.activeInHierarchy)
        {
            gameObject.SetActive(true);
            if (animator != null && animator.isActiveAndEnabled)
            {
                animator.SetTrigger(HashedParameters.TR_LOADED);
            }
        }

        // Pause and resume are tied to shouldPauseGame in SetFocus, Dismiss and OnUIPopEnded.
        if (shouldPauseGame) PauseInGame.Pause (false);
    }

    /// <summary>
    /// Method for restoring focus to this controller after another prompt/UI whatever gave way.
    /// </summary>
    public void RestoreFocus()
    {
        // Mark the game object as active
        gameObject.SetActive(true);

        // Control input
        canClick = false;
        // Blocks the click that closed the previous prompt from also acting here.
        if (userInput != null) secondsToEnableClick = userInput.secondsForClick;

        if (animator != null)
        {
            animator.SetTrigger(HashedParameters.TR_LOADED);
        }
    }

    public void PromptPushedOver(GameObject promptObject)
    {
        // Blocks interaction while a prompt covers this controller; a null prompt unblocks it.
        stopInteraction = (promptObject != null);
    }

    /// <summary>
    /// This controller request to dismiss itself and true is returned
    /// if it was correctly removed from the scene and false otherwise
    /// indicating that an animator was responsible for removing 
    /// and UIStack needs to pop again once the animation ends.
    /// </summary>
    public bool Dismiss()
    {
        // With waitForPresentation the object stays alive and OnUIPopEnded resumes the game and
        // destroys it.
        if (dismissEvent != null) dismissEvent.start();

        if (!waitForPresentation)
        {
            if (shouldPauseGame) PauseInGame.Resume();
            Destroy(gameObject);
            return true;
        }
        else
        {
            // If the animator is inactive, nothing triggers the removal.
            if (animator != null && animator.isActiveAndEnabled)
            {
                animator.SetTrigger(HashedParameters.TR_DESTROY);
            }
        }

        return false;
    }

    /// <summary>
    /// Method responsible for indicating if this controller needs to present a particular animation
    /// upon dismissing.
    /// </summary>
    /// <returns></returns>
    public bool ShouldWaitToDismiss()
    {
        return waitForPresentation;
    }

    /// <summary>
    /// Method called when a menu's pop has ended.
    /// </summary>
    public void OnUIPopEnded()
    {
        // The stack is told first, before the object is destroyed.
        UIStack.instance.PopEnded(gameObject);
        if (shouldPauseGame) PauseInGame.Resume();
        if (gameObject != null) Destroy(gameObject);
    }

    #endregion

    /// <summary>
    /// Should cycle between buttons selection when reaching one of the ends?
    /// </summary>
    [Tooltip("Should cycle between buttons selection when reaching one of the ends?")]
    public bool cycleButtonSelection = true;

    /// <summary>
    /// Property responsible for allowing this controller to use the game's default UI user input.
    /// </summary>
    public bool useDefaultUser = true;
    /// <summary>
    /// Allowed interaction on this controller.
    /// </summary>
    [Tooltip("Type of interaction allowed by this controller")]
    [BitMask(typeof(UIControllerNavigable.InteractionType))]
    public UIControllerNavigable.InteractionType allowedInteraction = InteractionType.Horizontal | InteractionType.Vertical | InteractionType.Submit | InteractionType.Back;
    /// <summary>
    /// Var used for holding the UINavigationSelectorInterface to be used
    /// in case this controller implements said interfae.
    /// </summary>
    protected UINavigationSelectorInterface[] selectorInterfaces = new UINavigationSelectorInterface[0];

    protected UIInteractableComponent lastSelected;

    #region Interaction Methods

    protected void OnJoystickEvent(Directions direction, Vector3 rawDirection)
    {
        bool validCandidate = false;

        // Continuous selection need to be tested first
        UIInteractableComponent continuousSel = SelectContinuous(selected, rawDirection, out validCandidate);

        // Continuous movement from the delegate takes priority over step movement.
        if (validCandidate) return;

        Vector2 selectionDirection = DirectionUtilities.DirectionToVector2(direction);

        // A held direction moves only once; the stick must change direction or return to centre
        // before the next step.
        if (direction == lastDirection) return;

        SelectNext(selected, selectionDirection, rawDirection, out validCandidate);

    }

    /// <summary>
    /// Callback executed when a key is received.
    /// </summary>
    /// <param name="actionKey"></param>
    /// <param name="keyState"></param>
    protected virtual void OnKeyEvent(ActionKey actionKey, KeyState keyState)
    {
        if (!allowInteraction || stopInteraction) return;
        // Only clicks act, and only after the click delay.
        if (keyState != KeyState.Click) return;

        if (!canClick) return;

        switch (actionKey)
        {
            case ActionKey.MenuBack:
                ShouldCancelSelection(this, selected);
                break;
            case ActionKey.MenuSubmit:
                ShouldSubmitSelection(this, selected);
                break;
        }
    }

    #endregion

    #region UI Navigation Methods

    /// <summary>
    /// Method responsible for selecting the next one in the passed direction.
    /// </summary>
    /// <param name="direction">direction.</param>
    public void SelectNext(Vector3 direction)
    {
        if (selectionHelper == null)
        {
            return;
        }

        bool cycle = false;
        // The helper wraps at the ends when cycleButtonSelection is set; a null result keeps the
        // current selection.
        UIInteractableComponent selection = selectionHelper.SelectNext(selected, direction, cycleButtonSelection, true, out cycle);

        if (selection != null)
        {
            selected = selection;
        }
    }

    /// <summary>
    /// Method responsible for selecting the passed object as current one (if foundable in the candidates).
    /// </summary>
    /// <param name="currentObject">Your. Current. Object.</param>
    public bool SelectObject(GameObject currentObject)
    {
        if (stopInteraction || currentObject == null || selectionHelper == null) return false;

        UIInteractableComponent toBeSelected = selectionHelper.SelectObject(currentObject);

        if (toBeSelected == null)
        {
            return false;
        }

        if (selected == toBeSelected)
        {
            return false;
        }

        selected = toBeSelected;

        return true;
    }

    /// <summary>
    /// Method implementation of method OnCameraHovered
    /// </summary>
    /// <param name="hoveredObject"></param>
    /// <param name="selected"></param>
    protected void OnCameraHoveredObject(GameObject hoveredObject, bool selected)
    {
        if (!allowInteraction || stopInteraction || !mouseSelection) return;

        if (selected)
        {
            // Hover events without real mouse movement are ignored, so a still cursor does not
            // take selection back from keyboard or pad.
            if ((UICamera.lastEventPosition - lastHoveredPosition).sqrMagnitude < 0.001f)
            {
                return;
            }

            lastHoveredPosition = UICamera.lastEventPosition;
            lastVectorDirection = Vector3.zero;
            SelectObject(hoveredObject);
        }
    }

    /// <summary>
    /// Method implementation of method OnCameraClickObject.
    /// </summary>
    /// <param name="g">Game object clicked</param>
    protected void OnCameraClickObject(GameObject g)
    {
        // A click on this controller's root turns mouse selection back on when it was forbidden
        // with allowIfClickedEmpty.
        if (!mouseSelection && allowIfClickedEmpty && g != null && g.transform == transform.root)
        {
            mouseSelection = true;
        }

        if (!allowInteraction || stopInteraction) return;

        // Clicks on objects without a parent make no sound.
        if (g == null || g.transform.parent == null) return;

        lastVectorDirection = Vector3.zero;

        if (clickEvent != null) clickEvent.start();
    }

    /// <summary>
    /// Property to simulate a button click
    /// </summary>
    public virtual void ClickCurrent()
    {
        ShouldSubmitSelection(this, selected);
    }

    /// <summary>
    /// Property responsible for triggering the CancelSelection chain if anyone is reading this UIController.
    /// </summary>
    public virtual void CancelCurrent()
    {
        ShouldCancelSelection(this, selected);
    }

    /// <summary>
    /// Callback executed when the pause button is pressed.
    /// </summary>
    virtual protected void PauseAction()
    {
        UIStack.instance.Pop();
    }

    /// <summary>
    /// Property to use specified input.
    /// </summary>
    public void UseInputForPlayer(PlayerActionManager player_)
    {
        if (player_ == null) return;

        UserInput i = player_.GetUserInputForUI();

        if (i == null) return;

        userInput = i;
        // Enabling and then disabling all inputs resets their state after the switch.
        UserInputManager.instance.EnableUserInputs();
        UserInputManager.instance.DisableUserInputs();
    }

    #endregion

    /// <summary>
    /// Var indicating whether to allow mouse selection or not.
    /// </summary>
    protected bool mouseSelection = true;

    /// <summary>
    /// Property allowing to reselect mouse selection if a newly incoming click is recognized
    /// and is not acting on this controller.
    /// </summary>
    protected bool allowIfClickedEmpty = true;

    #region NavigationInterface methods

    /// <summary>
    /// Returns true if this controller keeps track of the current selected object.
    /// </summary>
    /// <returns>Flag indicating whether this controller (as delegate) wants to keep track of current selected object.</returns>
    public bool KeepTrackOfSelection()
    {
        // This result is never used; the method always answers true.
        bool restoreSelection = (allowedInteraction & InteractionType.Horizontal) != InteractionType.Horizontal || (!((allowedInteraction & InteractionType.Vertical) == InteractionType.Vertical));
        return true;
    }

    /// <summary>
    /// Property responsible for triggering whatever action is needed upon receiving events fired within the Controller's context.
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="current"></param>
    public virtual bool ShouldSubmitSelection(UIControllerNavigable controller, UIInteractableComponent current)
    {
        // The delegate can veto; a false return stops the submit here.
        if (interactionDelegate != null)
        {
            if (!interactionDelegate.ShouldSubmitSelection(this, selected))
            {
                return false;
            }
        }

        // Submitting an item returns false; true means the submit was not handled here.
        if ((allowedInteraction & InteractionType.Submit) == InteractionType.Submit)
        {
            if (selected != null)
            {
                if (clickEvent != null) clickEvent.start();
                selected.Submit();
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Method responsible for selecting the next element at the given direction based on this controllers user settings.
    /// </summary>
    /// <param name="selectionDirection">direction requested to move to</param>
    /// <returns>The next selected element.</returns>
    public UIInteractableComponent SelectNext(UIInteractableComponent current, Vector2 selectionDirection, Vector2 rawDirection, out bool validSelection)
    {
        Directions d = DirectionUtilities.VectorToDirection(selectionDirection);

        if (selectorDelegate != null)
        {
            current = selectorDelegate.SelectNext(selected, selectionDirection, rawDirection, out validSelection);

            if (validSelection)
            {
                // Step succeeded through the delegate; this controller's own selection changes
                // only if the delegate does not track it.
                if (!selectorDelegate.KeepTrackOfSelection()) selected = current;
                lastDirection = d;
                return selected;
            }
        }

        validSelection = false;

        lastVectorDirection = rawDirection;

        // Axes that are not allowed are removed from both the vector and the direction flags, so a
        // diagonal input keeps only the allowed part.
        if ((allowedInteraction & InteractionType.Horizontal) != InteractionType.Horizontal)
        {
            rawDirection.x = 0;
            d &= (Directions.Up | Directions.Down);
        }

        if ((allowedInteraction & InteractionType.Vertical) != InteractionType.Vertical)
        {
            rawDirection.y = 0;
            d &= (Directions.Left | Directions.Right);
        }

        if ((d) != Directions.None)
        {
            // The unfiltered selectionDirection is passed here.
            SelectNext(selectionDirection);
        }

        // The held direction is kept unfiltered, as OnJoystickEvent compares the raw one.
        lastDirection = DirectionUtilities.VectorToDirection(selectionDirection);

        return selected;
    }

    public UIInteractableComponent SelectContinuous(UIInteractableComponent current, Vector2 rawDirection, out bool validSelection)
    {
        validSelection = false;

        if (selectorDelegate != null)
        {
            current = selectorDelegate.SelectContinuous(selected, rawDirection, out validSelection);

            if (validSelection)
            {
                lastDirection = DirectionUtilities.VectorToDirection(rawDirection);
            }
        }

        return current;
    }

    /// <summary>
    /// Method implementation for OnSelectorEnabled
    /// </summary>
    /// <param name="selected"></param>
    /// <param name="selectionDirection"></param>
    /// <returns></returns>
    public UIInteractableComponent OnSelectorEnabled(UIInteractableComponent selected, Vector2 selectionDirection)
    {
        return selected;
    }

    /// <summary>
    /// Method responsible for fetching the navigation targets.
    /// </summary>
    public void FetchComponents()
    {
        FetchInteractableComponents();
    }

    #endregion

    #region Selector Delegate methods

    /// <summary>
    /// Method responsible for cancelling the current selection.
    /// </summary>
    /// <param name="controller">Controller.</param>
    public virtual bool ShouldCancelSelection(UIControllerNavigable controller, UIInteractableComponent current)
    {
        if (interactionDelegate != null)
        {
            if (!interactionDelegate.ShouldCancelSelection(this, selected))
            {
                return false;
            }
        }

        // Without Back allowed the cancel is reported as handled without popping.
        if ((allowedInteraction & InteractionType.Back) != InteractionType.Back)
        {
            return true;
        }

        // Closes the top menu on the UI stack.
        UIStack.instance.Pop();
        return true;
    }

    /// <summary>
    /// Response to when a new item is selected by a hardware device.
    /// </summary>
    /// <param name="controller">Controller.</param>
    /// <param name="selected_">Selected candidate.</param>
    public void OnItemSelected(UIControllerNavigable controller, UIInteractableComponent selected_)
    {
        selected = selected_;
    }

    #endregion
}
