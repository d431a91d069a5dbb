/*
 * Remaps a stick binding made of a horizontal and a vertical action through the input mapper, one
 * direction at a time. Polling begins at Up; after each button is mapped, directionPolling is
 * rotated with DirectionUtilities.Rotate90CCW until Right has been mapped. If an axis is moved
 * instead, MapActionsToStick writes all four directions from that one axis. directionPolling is
 * the shared state that picks the action, pole and axis range for each step. The initial
 * assignments of both actions are snapshotted so timeouts and invalid input can restore them.
 * UpdateUI shows either one full-stick glyph or four direction glyphs.
 */
using System.Collections.Generic;
using GARNOVO;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

public class UIMappingAxis : UIMappingButton
{

    #region Variables
    [SerializeField]
    protected InputGlyphUI glyphUIPrefab;
    [SerializeField]
    protected UIGrid glyphParent;
    [SerializeField]
    protected bool splitStickDirections;

    //Store the direction that the Action controlled by this binding is moving
    protected Directions directionPolling;
    [HideInInspector]
    [SerializeField]
    protected ActionKey mVerticalAxisAction;
    protected InputAction mInputVerticalAction;
    protected List<InputGlyphUI> glyphs = new List<InputGlyphUI>(4);

    protected ActionElementMap[] mapsForAction = new ActionElementMap[0];
    /// <summary>
    /// StoreInitialMaps resizes this to the combined count of horizontal and vertical maps.
    /// </summary>
    protected ElementAssignment[] initialAssignments = new ElementAssignment[4];
    #endregion

    #region Properties
    public ActionKey verticalAxisAction
    {
        get
        {
            return mVerticalAxisAction;
        }
        set
        {
            // The binding is looked up again only when the key really changes.
            if (mVerticalAxisAction == value)
                return;

            mVerticalAxisAction = value;
            UpdateAction();
        }
    }
    public ActionKey horizontalAxisAction
    {
        get
        {
            return action;
        }
        set
        {
            action = value;
        }
    }
    public InputAction inputHorizontalAction
    {
        get
        {
            return inputAction;
        }
        set
        {
            inputAction = value;
        }
    }
    public InputAction inputVerticalAction
    {
        get
        {
            // The action is cached on first use by casting the key to its id; the setter keeps the
            // key and the cache in step.
            if (mInputVerticalAction == null)
            {
                mInputVerticalAction = ReInput.mapping.GetAction((int)verticalAxisAction);
            }
            return mInputVerticalAction;
        }
        set
        {
            if (mInputVerticalAction == value)
                return;

            verticalAxisAction = (ActionKey)value.id;
            mInputVerticalAction = value;
        }
    }
    public override int actionId
    {
        get
        {
            // Which action the current step binds depends on the polling direction: the horizontal
            // one when IsHorizontal holds, otherwise the vertical one.
            if (DirectionUtilities.IsHorizontal(directionPolling))
                return (int)horizontalAxisAction;
            else
                return (int) verticalAxisAction;
        }
    }
    #endregion

    #region Action config
    protected override void UpdateAction()
    {
        if (controllerMap != null)
        {
            // An axis element is tried first; failing that, a button mapped to the pole of the
            // current direction is used.
            Pole pole = GetPole();
            aem = GetActionElementMapForAxis(pole, ControllerElementType.Axis);
            if (aem == null)
            {
                aem = GetActionElementMapForAxis(pole, ControllerElementType.Button);
            }
        }
        UpdateUI();
    }
    #endregion

    #region UI
    public override void UpdateUI()
    {
        // Nothing is drawn until a binding has been found.
        if (aem == null)
            return;

        if (actionNameLabel != null)
        {
            actionNameLabel.text = Localization.Get(inputAction.descriptiveName);
        }

        if (!splitStickDirections && aem != null && aem.elementType == ControllerElementType.Axis)
        {
            // Glyphs 1 to 3 may be left from the four-direction view, so they are hidden and glyph
            // 0 is reused for the whole stick.
            for (int i = 1; i < 4; ++i)
            {
                if (glyphs.Count <= i)
                    break;
                InputGlyphUI glyph = glyphs[i];
                glyph.gameObject.SetActive(false);
            }

            InputGlyphUI glyph2;
            if (glyphs.Count > 0)
            {
                glyph2 = glyphs[0];
            }
            else
            {
                // Glyphs are created from the prefab under the grid only on demand, and kept in
                // the list for reuse.
                glyph2 = GameObjectUtils.Instantiate<InputGlyphUI>(glyphUIPrefab.gameObject, true, glyphParent.transform);
                glyphs.Add(glyph2);
            }
            glyph2.isAxis = true;
            // Combining all four flags marks the glyph as the whole stick rather than one
            // direction.
            glyph2.direction = Directions.Up | Directions.Down | Directions.Left | Directions.Right;
            glyph2.SetPlayerID(player.id + 1);
            glyph2.FullUpdate(0);

            // Hidden glyphs are left out of the grid layout before it is repositioned.
            glyphParent.hideInactive = true;
            glyphParent.Reposition();
        }
        else
        {
            // Four glyphs run from Up through each 90° rotation. They are reactivated because the
            // single-axis view may have hidden them.
            Directions direction = Directions.Up;
            for (int i = 0; i < 4; ++i)
            {
                InputGlyphUI glyph2;
                if (glyphs.Count > i)
                {
                    glyph2 = glyphs[i];
                }
                else
                {
                    glyph2 = GameObjectUtils.Instantiate<InputGlyphUI>(glyphUIPrefab.gameObject, true, glyphParent.transform);
                    glyphs.Add(glyph2);
                }
                glyph2.gameObject.SetActive(true);
                glyph2.isAxis = true;
                glyph2.direction = direction;
                glyph2.SetPlayerID(player.id + 1);
                glyph2.FullUpdate(0);
                direction = DirectionUtilities.Rotate90CCW(direction);
            }

            glyphParent.hideInactive = true;
            glyphParent.Reposition();
        }
    }
    #endregion

    #region Polling
    protected override void ConflictPostSequence(ref ConflictType conflictType, InputMapper.ConflictFoundEventData conflictData, InputMapper.ConflictResponse conflictResponse)
    {
        if (conflictData != null)
        {
            // The pending conflict is answered first and the glyphs refreshed, then the mapper is
            // stopped before any restart.
            conflictData.responseCallback(conflictResponse);
            conflictData = null;
            UpdateUI();
        }

        inputMapper.Stop();

        // An other-player conflict restarts polling with its own prompt; otherwise polling
        // restarts for the same direction if a sequence is still running.
        if ((conflictType & ConflictType.OtherPlayer) == ConflictType.OtherPlayer)
        {
            StartPolling("CONTROLS_ASK_FOR_INPUT_CONFLICT_PLAYER");
        }
        else if (directionPolling != Directions.None)
        {
            StartPolling("CONTROLS_ASK_FOR_INPUT");
        }

        // The ref parameter is cleared so the caller sees the conflict as handled.
        conflictType = ConflictType.None;
    }

    protected override void StartPolling(string messageKey)
    {
        // A new sequence always begins at Up; a running one keeps its current direction.
        if (directionPolling == Directions.None)
            directionPolling = Directions.Up;
        base.StartPolling(messageKey);
    }

    protected override void StoreInitialMaps()
    {
        ActionElementMap[] horizontalAEMs = controllerMap.GetElementMapsWithAction((int)horizontalAxisAction);
        ActionElementMap[] verticalAEMs = controllerMap.GetElementMapsWithAction((int)verticalAxisAction);
        // Horizontal maps fill the first slots and vertical maps the rest. For example, 1 plus 2
        // maps gives 3 slots, with indexes 0, 1 and 2.
        if (initialAssignments.Length != horizontalAEMs.Length + verticalAEMs.Length)
            initialAssignments = new ElementAssignment[(horizontalAEMs.Length + verticalAEMs.Length)];

        int counter = 0;
        foreach (ActionElementMap aem_ in horizontalAEMs)
        {
            CreateElementAssignmentFromAEM(aem_, out initialAssignments[counter]);
            ++counter;
        }
        foreach (ActionElementMap aem_ in verticalAEMs)
        {
            CreateElementAssignmentFromAEM(aem_, out initialAssignments[counter]);
            ++counter;
        }
    }

    protected override void RemovePrompt()
    {
        base.RemovePrompt();
        // Clearing the direction ends the sequence, so a later StartPolling begins at Up again.
        directionPolling = Directions.None;
        conflictData = null;
    }
    #endregion

    #region Something else
    protected override string PromptMessage(string messageKey)
    {
        // The direction's enum name is itself looked up as a localization key and inserted into
        // the prompt text.
        return string.Format(Localization.Get(messageKey), Localization.Get(directionPolling.ToString()));
    }

    protected ActionElementMap GetActionElementMapForAxis(Pole pole, ControllerElementType ceType)
    {
        // The matching maps are stored in a field on every call. Axis entries match on type alone;
        // button entries must also contribute to the requested pole.
        mapsForAction = controllerMap.GetElementMapsWithAction(actionId);
        if (mapsForAction == null)
            return null;
        for (int i = 0; i < mapsForAction.Length; ++i)
        {
            ActionElementMap currentAEM = mapsForAction[i];

            if (currentAEM.elementType == ceType)
            {
                if ((currentAEM.elementType == ControllerElementType.Button && currentAEM.axisContribution == pole) || currentAEM.elementType == ControllerElementType.Axis)
                    return currentAEM;
            }
        }
        return null;
    }

    protected override void OnInputMapped(InputMapper.InputMappedEventData mappedData)
    {
        // When the result is rejected, the prompt is closed and the earlier mapping put back.
        if (MappingIsInvalid(aem))
        {
            RemovePrompt();
            base.RestoreToInitialMapping();
            return;
        }

        // Right is the last step of the button sequence, so mapping it ends polling.
        if (directionPolling == Directions.Right)
        {
            directionPolling = Directions.None;
            inputMapper.Stop();
            RemovePrompt();
        }
        else
        {
            
            // The return skips the UpdateUI call below, since RemovePrompt has already ended the
            // sequence.
            if (mappedData.actionElementMap.elementType == ControllerElementType.Axis)
            {
                //if we pushed an axis, we want to map all the its buttons in sequence up, down, left and right
                //start with up
                MapActionsToStick(mappedData.actionElementMap);
                RemovePrompt();
                return;
            }
            else
            {
                inputMapper.Stop();
                // The mapper is stopped before polling resumes, so the next prompt and range
                // follow the rotated direction.
                directionPolling = DirectionUtilities.Rotate90CCW(directionPolling);
                StartPolling("CONTROLS_ASK_FOR_INPUT");
            }
        }
        UpdateUI();
    }

    protected override void OnInputTimedOut(InputMapper.TimedOutEventData obj)
    {
        // The direction is cleared first so nothing restarts polling, then both actions are
        // restored.
        directionPolling = Directions.None;
        RestoreToInitialMapping();
        RemovePrompt();
        UpdateUI();
    }
    protected override void SolveConflict(InputMapper.ConflictFoundEventData conflictData, ref UIMappingButton.ConflictType conflictType)
    {
        // Cancel is the answer unless a branch below changes it: for no conflict, for a conflict
        // with another player, and after an invalid mapping is restored.
        conflictResponse = InputMapper.ConflictResponse.Cancel;
        if (conflictType == ConflictType.None)
            return;
        if (ConflictMappingIsInvalid(conflictData))
        {
            RestoreToInitialMapping();
            return;
        }

        conflictResponse = InputMapper.ConflictResponse.Cancel;
        if ((conflictType & ConflictType.OtherPlayer) == ConflictType.OtherPlayer)
        {
            conflictResponse = InputMapper.ConflictResponse.Cancel; //default action when conflict found and there is more than one player
        }
        else if ((conflictType & ConflictType.Self) == ConflictType.Self && aem != null)
        {
            // The conflict is resolved by swapping when the keys differ. This binding's assignment
            // is copied with the conflicting entry's element, action and map ids, written over
            // that entry and answered with Add.
            if (selfConflict.keyCode != aem.keyCode)
            {
                ElementAssignment assignement;
                CreateElementAssignmentFromAEM(aem, out assignement);
                assignement.elementIdentifierId = selfConflict.elementIdentifierId;
                assignement.actionId = selfConflict.actionId;
                assignement.elementMapId = selfConflict.elementMapId;

                aem.controllerMap.ReplaceOrCreateElementMap(assignement);
                conflictResponse = InputMapper.ConflictResponse.Add;

                if (resultDelegate != null)
                    resultDelegate.OnMappingSwap(this, selfConflict.actionId);
            }
        }
        else
        {
            // Any other kind of conflict simply adds the new binding next to the existing one.
            conflictResponse = InputMapper.ConflictResponse.Add;
        }
    }

    protected override void RestoreToInitialMapping()
    {
        // With no snapshot taken there is nothing to restore.
        if (initialAssignments == null || initialAssignments.Length == 0)
            return;
        RestoreMappingForAction(horizontalAxisAction);
        RestoreMappingForAction(verticalAxisAction);
    }

    void RestoreMappingForAction(ActionKey action)
    {
        // Each current map is paired with the snapshot that has the same element map id and
        // rewritten from it.
        ActionElementMap[] actionElementMaps = controllerMap.GetElementMapsWithAction((int)action);
        ElementAssignment currentAssignment = initialAssignments[0];

        foreach (ActionElementMap actionElementMap in actionElementMaps)
        {
            for (int i = 0; i < initialAssignments.Length; ++i)
            {
                currentAssignment = initialAssignments[i];
                if (currentAssignment.elementMapId == actionElementMap.id)
                    break;
            }

            actionElementMap.controllerMap.ReplaceOrCreateElementMap(currentAssignment);
        }
    }

    protected void MapActionsToStick(ActionElementMap actionElementMap)
    {
        // Axis ids are paired as even and odd: elementIdentifierId 3 gives 3 / 2 = 1 in integer
        // division, so the even id is 2 and the odd id is 3. Horizontal directions get the even id
        // and vertical ones the odd id.
        int axisElementId = Mathf.FloorToInt(actionElementMap.elementIdentifierId / 2) * 2;
        int buttonElementId = axisElementId + 1;

        // The same full-axis assignment is reused for all four writes. Setting directionPolling
        // before each configure changes its action and pole; Up and Down differ only in pole.
        ElementAssignment assignment = new ElementAssignment();
        assignment.type = ElementAssignmentType.FullAxis;
        directionPolling = Directions.Up;
        ConfigureElementAssignment(ref assignment, axisElementId, buttonElementId);
        controllerMap.ReplaceOrCreateElementMap(assignment);

        directionPolling = Directions.Down;
        ConfigureElementAssignment(ref assignment, axisElementId, buttonElementId);
        controllerMap.ReplaceOrCreateElementMap(assignment);

        directionPolling = Directions.Left;
        ConfigureElementAssignment(ref assignment, axisElementId, buttonElementId);
        controllerMap.ReplaceOrCreateElementMap(assignment);

        directionPolling = Directions.Right;
        ConfigureElementAssignment(ref assignment, axisElementId, buttonElementId);
        controllerMap.ReplaceOrCreateElementMap(assignment);
    }

    protected void ConfigureElementAssignment(ref ElementAssignment assignment, int horizontalElementId, int verticalElementId)
    {
        // Every field here reads directionPolling, directly or through actionId, so it must be set
        // before this call.
        assignment.axisContribution = GetPole();
        assignment.actionId = actionId;
        assignment.axisRange = AxisRange.Full;
        if (DirectionUtilities.IsHorizontal(directionPolling))
            assignment.elementIdentifierId = horizontalElementId;
        else
            assignment.elementIdentifierId = verticalElementId;
    }
    protected Pole GetPole()
    {
        // Left and Down give the negative pole; every other direction gives positive.
        bool positive = directionPolling == Directions.Left || directionPolling == Directions.Down;
        return positive ? Pole.Negative : Pole.Positive;
    }
    protected override void SetupMapperContext(ref InputMapper.Context context)
    {
        base.SetupMapperContext(ref context);
        // The same direction test limits the action range to one half of the axis, so only that
        // half is bound.
        bool positive = directionPolling == Directions.Left || directionPolling == Directions.Down;
        AxisRange axisRange = positive ? AxisRange.Negative : AxisRange.Positive;
        remappingContext.actionRange = axisRange;
    }

    protected override void SetupInputMapper(ref InputMapper inputMapper)
    {
        // Axes are accepted, so a stick push can trigger the full-stick mapping. Conflicts are
        // checked across all players and default to Replace, and timeToCancelMapping sets the
        // timeout.
        inputMapper.options.allowAxes = true;
        inputMapper.options.allowKeyboardKeysWithModifiers = false;
        inputMapper.options.checkForConflicts = true;
        inputMapper.options.checkForConflictsWithAllPlayers = true;
        inputMapper.options.defaultActionWhenConflictFound = InputMapper.ConflictResponse.Replace;
        inputMapper.options.timeout = timeToCancelMapping;
    }
    #endregion

}
