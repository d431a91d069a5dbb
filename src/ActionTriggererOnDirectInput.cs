/// <summary>
/// Polls the chosen inputs every frame instead of waiting for keyListeners events. Subscribe
/// enables the component and picks what to poll: every input the manager holds when useAnyInput is
/// set, otherwise the assigned userInput or, failing that, the manager's last used input. Update
/// keeps calling Subscribe while initialized is false, then tests each action key against
/// statesToTrigger and hands the first hit to the base OnKeyPressed, which filters it and may call
/// Act. Unsubscribe only disables the component, which stops the polling.
/// </summary>
public class ActionTriggererOnDirectInput : ActionTriggererOnInput
{
    protected UserInput[] userInputs = new UserInput[0];

    /// <summary>
    /// Unlike the base setter, this one attaches no keyListeners, so keys reach OnKeyPressed here
    /// only through the polling in Update.
    /// </summary>
    public override UserInput userInput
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
            this.mUserInput = value;
        }
    }

    protected override void Update()
    {
        // Subscribes as the base does, until an input is found.
        if (!this.initialized)
        {
            this.Subscribe();
        }
        // Null entries are skipped, so polling can start before every input exists.
        for (int i = 0; i < this.userInputs.Length; i++)
        {
            UserInput userInput = this.userInputs[i];
            if (userInput == null)
            {
                continue;
            }
            for (int j = 0; j < this.actionKeys.Length; j++)
            {
                ActionKey key = this.actionKeys[j];
                switch (this.statesToTrigger)
                {
                    case KeyState.Down:
                        if (userInput.GetButtonDown(key))
                        {
                            this.OnKeyPressed(key, KeyState.Down);
                            // Returning ends the frame's scan, so at most one key triggers per
                            // frame across all inputs.
                            return;
                        }
                        break;
                    case KeyState.Pressed:
                        if (userInput.GetButton(key))
                        {
                            this.OnKeyPressed(key, KeyState.Pressed);
                            return;
                        }
                        break;
                    case KeyState.Up:
                        if (userInput.GetButtonUp(key))
                        {
                            this.OnKeyPressed(key, KeyState.Up);
                            return;
                        }
                        break;
                    case KeyState.Click:
                        // Click fires only when GetButtonPrev and GetButtonUp both report true for
                        // the key in the same frame.
                        if (userInput.GetButtonPrev(key) && userInput.GetButtonUp(key))
                        {
                            this.OnKeyPressed(key, KeyState.Click);
                            return;
                        }
                        break;
                }
            }
        }
    }

    public override void Subscribe()
    {
        base.enabled = true;
        this.lastKey = ActionKey.None;
        int keyCount = 0;
        if (this.useAnyInput)
        {
            this.userInputs = UserInputManager.instance.inputsArray;
        }
        else if (this.userInput == null)
        {
            // The fallback input is not stored in userInput, so each retry of Subscribe asks the
            // manager again.
            this.userInputs = new UserInput[]
            {
                UserInputManager.instance.LastInputUsed()
            };
        } else
        {
            this.userInputs = new UserInput[]
            {
                this.userInput
            };
        }
        // Only the first entry is tested; an empty array or a null first entry leaves initialized
        // false, so Update retries next frame.
        this.initialized = this.userInputs.Length > 0 && this.userInputs[0] != null;
        // keyCount stays zero, so lastKeys is always empty here.
        this.lastKeys = new ActionKey[keyCount];
        for (int i = 0; i < keyCount; i++)
        {
            this.lastKeys[i] = ActionKey.None;
        }
    }

    public override void Unsubscribe()
    {
        // It neither detaches listeners nor clears initialized, so enabling the component again
        // resumes polling the same inputs.
        base.enabled = false;
    }
}
