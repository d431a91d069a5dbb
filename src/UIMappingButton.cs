using System;
using System.Collections.Generic;
using UnityEngine;
using Rewired;

/// <summary>
/// One remappable action row of the controls screen. Clicked, it shows a
/// <see cref="PromptMappingKeyUI"/> and polls Rewired's <see cref="InputMapper"/> for the
/// player's next key or button; the new binding replaces the action's one, a clash with another
/// of the player's actions swaps the two bindings, a clash with another player asks again, and a
/// time-out restores the bindings the row had when polling began.
/// </summary>
public class UIMappingButton : MonoBehaviour
{
    /// <summary>
    /// Whose bindings the element that was pressed already holds.
    /// </summary>
    [Flags]
    public enum ConflictType
    {
        None = 0,
        Self = 1,
        OtherPlayer = 2
    }

    [SerializeField]
    protected UILabel actionNameLabel;
    [Tooltip("Shows the element bound to the action")]
    [SerializeField]
    protected InputGlyphUI glyph;
    [SerializeField]
    protected PromptMappingKeyUI promptPrefab;
    [Tooltip("Seconds without input before the mapping is cancelled")]
    [SerializeField]
    protected float timeToCancelMapping = 5f;
    [HideInInspector]
    [SerializeField]
    protected ActionKey mAction;

    /// <summary>
    /// The menu holding this row; it ignores input while a prompt is shown.
    /// </summary>
    public UIControllerNavigable menuController;
    /// <summary>
    /// Told when a mapping is made and when a binding was swapped with another action.
    /// </summary>
    public MappingResultInterface resultDelegate;

    protected ControllerType mControllerType;
    protected Player mPlayer;
    protected InputAction mInputAction;
    protected ControllerMap controllerMap;
    /// <summary>
    /// The binding shown and replaced by the next mapping.
    /// </summary>
    protected ActionElementMap aem;

    protected InputMapper inputMapper;
    protected InputMapper.Context remappingContext;
    protected InputMapper.ConflictFoundEventData conflictData;
    protected InputMapper.ConflictResponse conflictResponse;
    /// <summary>
    /// The player's own binding that the pressed element clashes with.
    /// </summary>
    protected ElementAssignmentConflictInfo selfConflict;

    protected PromptMappingKeyUI prompt;
    protected float pollingStartTime;
    /// <summary>
    /// The action's bindings when polling began; null until stored.
    /// </summary>
    protected List<ElementAssignment> initialMaps;

    /// <summary>
    /// The controller whose map is edited; changing it reloads the row.
    /// </summary>
    public ControllerType controllerType
    {
        get
        {
            return mControllerType;
        }
        set
        {
            if (mControllerType == value) return;
            mControllerType = value;
            Reload();
        }
    }

    /// <summary>
    /// The Rewired player whose map is edited; changing it reloads the row.
    /// </summary>
    public Player player
    {
        get
        {
            return mPlayer;
        }
        set
        {
            if (mPlayer == value) return;
            mPlayer = value;
            Reload();
        }
    }

    public ActionKey action
    {
        get
        {
            return mAction;
        }
        set
        {
            if (mAction == value) return;
            mAction = value;
            mInputAction = null;
            UpdateAction();
        }
    }

    /// <summary>
    /// The Rewired action of <see cref="action"/>.
    /// </summary>
    public InputAction inputAction
    {
        get
        {
            if (mInputAction == null)
            {
                mInputAction = ReInput.mapping.GetAction((int)mAction);
            }
            return mInputAction;
        }
        set
        {
            mInputAction = value;
            if (value != null)
            {
                mAction = (ActionKey)value.id;
            }
        }
    }

    /// <summary>
    /// The action the next mapping binds.
    /// </summary>
    public virtual int actionId
    {
        get
        {
            return (int)action;
        }
    }

    /// <summary>
    /// Takes the map of the player's controller of <see cref="controllerType"/> (the enabled one
    /// first) and shows the action's binding.
    /// </summary>
    public void Initialize()
    {
        controllerMap = null;
        if (player != null)
        {
            foreach (ControllerMap map in player.controllers.maps.GetAllMapsInCategory(InputMappings.CategoryInGame))
            {
                if (map.controllerType == controllerType && (controllerMap == null || (map.enabled && !controllerMap.enabled)))
                {
                    controllerMap = map;
                }
            }
        }
        UpdateAction();
    }

    protected void Reload()
    {
        if (mInputAction != null)
        {
            Initialize();
        }
    }

    protected virtual void OnDisable()
    {
        if (inputMapper != null)
        {
            inputMapper.Stop();
        }
        if (prompt != null)
        {
            RestoreToInitialMapping();
            RemovePrompt();
        }
    }

    protected virtual void Update()
    {
        if (prompt != null && timeToCancelMapping > 0)
        {
            prompt.UpdateProgress((Time.unscaledTime - pollingStartTime) / timeToCancelMapping);
        }
    }

    /// <summary>
    /// Clicked (NGUI's message, also sent by <see cref="UIInteractableButton.Submit"/>): asks for
    /// the new key.
    /// </summary>
    protected void OnClick()
    {
        if (prompt == null)
        {
            StartPolling(LocalizationKeys.CONTROLS_ASK_FOR_INPUT);
        }
    }

    protected virtual void UpdateAction()
    {
        aem = null;
        if (controllerMap != null)
        {
            ActionElementMap[] maps = controllerMap.GetElementMapsWithAction(actionId);
            if (maps.Length > 0)
            {
                aem = maps[0];
            }
        }
        UpdateUI();
    }

    /// <summary>
    /// Shows the action's name and its binding.
    /// </summary>
    public virtual void UpdateUI()
    {
        if (actionNameLabel != null && inputAction != null)
        {
            actionNameLabel.text = Localization.Get(inputAction.descriptiveName);
        }

        if (glyph != null && player != null)
        {
            glyph.gameObject.SetActive(aem != null);
            glyph.SetAction(action);
            glyph.SetPlayerID(player.id + 1);
            glyph.FullUpdate(0);
        }
    }

    /// <summary>
    /// Shows the prompt with the message and polls for the next input; the bindings are stored
    /// first when no prompt was shown yet.
    /// </summary>
    protected virtual void StartPolling(string messageKey)
    {
        if (controllerMap == null)
        {
            return;
        }

        if (prompt == null)
        {
            StoreInitialMaps();
            if (promptPrefab != null && UIStack.instance != null)
            {
                GameObject promptObject = UIStack.instance.PromptUI(promptPrefab);
                prompt = promptObject != null ? promptObject.GetComponent<PromptMappingKeyUI>() : null;
            }
            if (prompt != null)
            {
                prompt.closeOnAnyAction = false;
            }
            if (menuController != null)
            {
                menuController.stopInteraction = true;
            }
        }

        if (prompt != null)
        {
            prompt.ShowMessage(PromptMessage(messageKey));
            prompt.usingController = controllerType == ControllerType.Joystick;
        }

        if (inputMapper == null)
        {
            inputMapper = new InputMapper();
            SetupInputMapper(ref inputMapper);
            inputMapper.InputMappedEvent += OnMapperInputMapped;
            inputMapper.ConflictFoundEvent += OnMapperConflictFound;
            inputMapper.TimedOutEvent += OnInputTimedOut;
        }

        UpdateAction();
        SetupMapperContext(ref remappingContext);
        pollingStartTime = Time.unscaledTime;
        inputMapper.Start(remappingContext);
    }

    /// <summary>
    /// Keeps the action's bindings so that <see cref="RestoreToInitialMapping"/> can put them back.
    /// </summary>
    protected virtual void StoreInitialMaps()
    {
        initialMaps = new List<ElementAssignment>();
        foreach (ActionElementMap map in controllerMap.GetElementMapsWithAction(actionId))
        {
            ElementAssignment assignment;
            CreateElementAssignmentFromAEM(map, out assignment);
            initialMaps.Add(assignment);
        }
    }

    /// <summary>
    /// Puts back the action's bindings stored when polling began, dropping the ones made since.
    /// </summary>
    protected virtual void RestoreToInitialMapping()
    {
        if (initialMaps == null || controllerMap == null)
        {
            return;
        }

        foreach (ActionElementMap map in controllerMap.GetElementMapsWithAction(actionId))
        {
            if (!initialMaps.Exists(a => a.elementMapId == map.id))
            {
                controllerMap.DeleteElementMap(map.id);
            }
        }
        foreach (ElementAssignment assignment in initialMaps)
        {
            controllerMap.ReplaceOrCreateElementMap(assignment);
        }
        UpdateAction();
    }

    /// <summary>
    /// Closes the prompt and gives input back to the menu.
    /// </summary>
    protected virtual void RemovePrompt()
    {
        if (prompt != null)
        {
            if (UIStack.instance != null && UIStack.instance.currentUI == prompt.gameObject)
            {
                UIStack.instance.Pop();
            }
            else
            {
                Destroy(prompt.gameObject);
            }
            prompt = null;
        }

        if (menuController != null)
        {
            menuController.stopInteraction = false;
        }
    }

    /// <summary>
    /// The text of the prompt for a localization key.
    /// </summary>
    protected virtual string PromptMessage(string messageKey)
    {
        return Localization.Get(messageKey);
    }

    void OnMapperInputMapped(InputMapper.InputMappedEventData mappedData)
    {
        aem = mappedData.actionElementMap;
        OnInputMapped(mappedData);
    }

    void OnMapperConflictFound(InputMapper.ConflictFoundEventData data)
    {
        conflictData = data;
        ConflictType conflictType = ConflictType.None;
        foreach (ElementAssignmentConflictInfo conflict in data.conflicts)
        {
            if (player != null && conflict.playerId == player.id)
            {
                conflictType |= ConflictType.Self;
                selfConflict = conflict;
            }
            else
            {
                conflictType |= ConflictType.OtherPlayer;
            }
        }

        SolveConflict(data, ref conflictType);
        ConflictPostSequence(ref conflictType, data, conflictResponse);
    }

    /// <summary>
    /// The new binding is made: the prompt closes and the delegate is told; an invalid binding
    /// is undone.
    /// </summary>
    protected virtual void OnInputMapped(InputMapper.InputMappedEventData mappedData)
    {
        if (MappingIsInvalid(aem))
        {
            RestoreToInitialMapping();
        }
        RemovePrompt();
        UpdateUI();

        if (resultDelegate != null)
        {
            resultDelegate.OnMappingDone(this);
        }
    }

    /// <summary>
    /// No input came in time: the stored bindings are put back.
    /// </summary>
    protected virtual void OnInputTimedOut(InputMapper.TimedOutEventData data)
    {
        RestoreToInitialMapping();
        RemovePrompt();
        UpdateUI();
    }

    /// <summary>
    /// Chooses <see cref="conflictResponse"/>: a clash with another player or with a reserved
    /// action cancels; a clash with the player's own action gives that action this row's old
    /// element (the bindings swap) and adds the new one.
    /// </summary>
    protected virtual void SolveConflict(InputMapper.ConflictFoundEventData conflictData, ref ConflictType conflictType)
    {
        conflictResponse = InputMapper.ConflictResponse.Cancel;
        if (conflictType == ConflictType.None || ConflictMappingIsInvalid(conflictData))
        {
            return;
        }

        if ((conflictType & ConflictType.OtherPlayer) == ConflictType.OtherPlayer)
        {
            return;
        }

        if (aem != null)
        {
            ElementAssignment swapped;
            CreateElementAssignmentFromAEM(aem, out swapped);
            swapped.actionId = selfConflict.actionId;
            swapped.elementMapId = selfConflict.elementMapId;
            aem.controllerMap.ReplaceOrCreateElementMap(swapped);

            if (resultDelegate != null)
            {
                resultDelegate.OnMappingSwap(this, selfConflict.actionId);
            }
        }
        conflictResponse = InputMapper.ConflictResponse.Add;
    }

    /// <summary>
    /// Answers the mapper; a cancelled mapping asks again, with the other-player message when
    /// that was the clash.
    /// </summary>
    protected virtual void ConflictPostSequence(ref ConflictType conflictType, InputMapper.ConflictFoundEventData conflictData, InputMapper.ConflictResponse conflictResponse)
    {
        if (conflictData != null)
        {
            conflictData.responseCallback(conflictResponse);
        }
        this.conflictData = null;

        if (conflictResponse == InputMapper.ConflictResponse.Cancel)
        {
            inputMapper.Stop();
            bool otherPlayer = (conflictType & ConflictType.OtherPlayer) == ConflictType.OtherPlayer;
            StartPolling(otherPlayer ? LocalizationKeys.CONTROLS_ASK_FOR_INPUT_CONFLICT_PLAYER : LocalizationKeys.CONTROLS_ASK_FOR_INPUT);
        }
        conflictType = ConflictType.None;
    }

    /// <summary>
    /// Points the context at this row's action, map and binding to replace.
    /// </summary>
    protected virtual void SetupMapperContext(ref InputMapper.Context context)
    {
        if (context == null)
        {
            context = new InputMapper.Context();
        }
        context.actionId = actionId;
        context.actionRange = AxisRange.Full;
        context.controllerMap = controllerMap;
        context.actionElementMapToReplace = aem;
    }

    /// <summary>
    /// Buttons and keys only, checked against every player's bindings, given up after
    /// <see cref="timeToCancelMapping"/>.
    /// </summary>
    protected virtual void SetupInputMapper(ref InputMapper inputMapper)
    {
        inputMapper.options.allowAxes = false;
        inputMapper.options.checkForConflicts = true;
        inputMapper.options.checkForConflictsWithAllPlayers = true;
        inputMapper.options.defaultActionWhenConflictFound = InputMapper.ConflictResponse.Replace;
        inputMapper.options.timeout = timeToCancelMapping;
    }

    /// <summary>
    /// True when the binding is missing or no longer in its map.
    /// </summary>
    protected bool MappingIsInvalid(ActionElementMap map)
    {
        return map == null || map.controllerMap == null || Array.IndexOf(map.controllerMap.GetElementMapsWithAction(map.actionId), map) < 0;
    }

    /// <summary>
    /// True when the clash is with an action the player may not remap, such as the menu keys.
    /// </summary>
    protected bool ConflictMappingIsInvalid(InputMapper.ConflictFoundEventData data)
    {
        if (data == null || data.conflicts == null)
        {
            return true;
        }
        foreach (ElementAssignmentConflictInfo conflict in data.conflicts)
        {
            InputAction conflictAction = ReInput.mapping.GetAction(conflict.actionId);
            if (conflictAction == null || !conflictAction.userAssignable)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The assignment that recreates the binding in place.
    /// </summary>
    protected void CreateElementAssignmentFromAEM(ActionElementMap map, out ElementAssignment assignment)
    {
        assignment = new ElementAssignment();
        assignment.elementIdentifierId = map.elementIdentifierId;
        assignment.axisRange = map.axisRange;
        assignment.keyboardKey = map.keyCode;
        assignment.axisContribution = map.axisContribution;
        assignment.actionId = map.actionId;
        assignment.elementMapId = map.id;
        if (map.keyCode != KeyCode.None)
        {
            assignment.type = ElementAssignmentType.KeyboardKey;
        }
        else if (map.elementType == ControllerElementType.Axis)
        {
            assignment.type = map.axisRange == AxisRange.Full ? ElementAssignmentType.FullAxis : ElementAssignmentType.SplitAxis;
        }
        else
        {
            assignment.type = ElementAssignmentType.Button;
        }
    }
}
