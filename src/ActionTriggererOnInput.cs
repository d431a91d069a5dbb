/// <summary>
/// Triggers an action when one of actionKeys is reported through a UserInput's keyListeners event.
/// Subscribe attaches OnKeyPressed either to every input the manager holds, and through
/// OnInputSubscribed to inputs added or removed later, or to a single input, which defaults to the
/// manager's last used one. Update retries Subscribe each frame until that succeeds. OnKeyPressed
/// filters by key state and key, and Act detaches everything first when disableOnAct is set.
/// Unsubscribe, which OnDisable also runs, removes the handlers and clears initialized.
/// </summary>
public class ActionTriggererOnInput : ActionTriggerer
{
    public bool useAnyInput;

    public bool useClick;

    public ActionKey[] actionKeys = new ActionKey[0];

    protected ActionKey[] lastKeys = new ActionKey[0];

    protected ActionKey lastKey;

    public KeyState statesToTrigger;

    protected UserInput mUserInput;

    public bool disableOnAct = true;

    protected bool isSubscribed;

    protected bool initialized;

    /// <summary>
    /// Moves the handler from the old input to the new one, so only the current input calls
    /// OnKeyPressed through this property.
    /// </summary>
    public virtual UserInput userInput
    {
        get
        {
            return this.mUserInput;
        }
        set
        {
            if (this.mUserInput == value)
            {
                return;
            }
            if (this.mUserInput != null)
            {
                this.mUserInput.keyListeners -= this.OnKeyPressed;
            }
            this.mUserInput = value;
            if (this.mUserInput != null)
            {
                this.mUserInput.keyListeners += this.OnKeyPressed;
            }
        }
    }

    private void OnDisable()
    {
        this.Unsubscribe();
    }

    protected virtual void Update()
    {
        if (this.initialized)
        {
            return;
        }
        this.Subscribe();
    }

    public override void Act()
    {
        if (this.disableOnAct)
        {
            this.Unsubscribe();
        }
        base.Act();
    }

    protected virtual void OnKeyPressed(ActionKey actionKey, KeyState keyState)
    {
        // Without useClick, this passes only when every bit of keyState is also set in
        // statesToTrigger; a keyState equal to statesToTrigger always passes.
        if ((keyState & this.statesToTrigger) != keyState && !this.useClick)
        {
            return;
        }
        // With useClick the test above is bypassed and only Click is accepted.
        if (this.useClick && keyState != KeyState.Click) return;

        for (int i = 0; i < this.actionKeys.Length; i++)
        {
            if (this.actionKeys[i] == actionKey)
            {
                this.Act();
                return;
            }
        }
        // A key that matched no action is kept in lastKey; Subscribe resets it to None.
        this.lastKey = actionKey;
    }

    public virtual void Subscribe()
    {
        this.lastKey = ActionKey.None;
        int inputCount = 0;
        if (this.useAnyInput)
        {
            UserInput[] inputs = UserInputManager.instance.inputsArray;
            this.initialized = (inputs.Length > 0);
            for (int i = 0; i < inputs.Length; i++)
            {
                // An input met while retrying may already hold the listener from OnInputSubscribed.
                inputs[i].keyListeners -= this.OnKeyPressed;
                inputs[i].keyListeners += this.OnKeyPressed;
                inputCount++;
            }
            // isSubscribed keeps repeated Subscribe calls from adding OnInputSubscribed more than
            // once.
            if (!this.isSubscribed)
            {
                // Also follows inputs subscribed later.
                UserInputManager.instance.inputSubscribedListeners += this.OnInputSubscribed;
                this.isSubscribed = true;
            }
        }
        else
        {
            if (this.userInput == null)
            {
                // The setter attaches the listener; if LastInputUsed returns null, initialized
                // stays false and Update tries again next frame.
                this.userInput = UserInputManager.instance.LastInputUsed();
            }
            else
            {
                // The setter would see no change here, so the listener is added directly.
                this.userInput.keyListeners += this.OnKeyPressed;
            }
            this.initialized = (this.userInput != null);
        }
        // lastKeys gets one None slot per input joined in the useAnyInput branch; the single-input
        // branch leaves it empty.
        this.lastKeys = new ActionKey[inputCount];
        for (int j = 0; j < inputCount; j++)
        {
            this.lastKeys[j] = ActionKey.None;
        }
    }

    private void OnInputSubscribed(UserInput userInput, bool wasSubscribed)
    {
        // true means the input joined, so the handler is added; false removes it.
        if (wasSubscribed)
        {
            userInput.keyListeners += this.OnKeyPressed;
        }
        else
        {
            userInput.keyListeners -= this.OnKeyPressed;
        }
    }

    public virtual void Unsubscribe()
    {
        // When no manager instance is available, the manager-side handlers are left alone.
        if (this.useAnyInput && UserInputManager.instanceAvailable)
        {
            UserInput[] inputs = UserInputManager.instance.inputsArray;
            for (int i = 0; i < inputs.Length; i++)
            {
                inputs[i].keyListeners -= this.OnKeyPressed;
            }
        }
        if (this.isSubscribed && UserInputManager.instanceAvailable)
        {
            UserInputManager.instance.inputSubscribedListeners -= this.OnInputSubscribed;
            this.isSubscribed = false;
        }
        if (this.userInput != null)
        {
            this.userInput.keyListeners -= this.OnKeyPressed;
        }
        // While the component stays enabled, Update calls Subscribe again on the next frame.
        this.initialized = false;
    }
}
