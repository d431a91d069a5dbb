/*
 * A question dialog that reports the user's accept or cancel to a registered delegate and, by
 * default, closes itself afterwards.
 */
using UnityEngine;

public class PromptUI : MonoBehaviour
{
    [Tooltip("The question is shown here")]
    [SerializeField]
    protected UILabel label;

    [SerializeField]
    public bool closeOnAnyAction = true;

    protected PromptUIInterface interfaceDelegate;

    public void PromptWithDelegate(PromptUIInterface interfaceDelegate_)
    {
        // Notify clears the delegate after each answer, so this must be called again before every
        // prompt.
        interfaceDelegate = interfaceDelegate_;
    }

    public void ShowMessage(string message)
    {
        if (label != null)
        {
            label.text = message;
        }
    }

    public void OnAccept()
    {
        Notify(true);
    }

    public void OnCancel()
    {
        Notify(false);
    }

    protected void Notify(bool accepted)
    {
        // The delegate hears the answer before Close runs. It is cleared only after Close, so
        // OnPromptClosed still reaches it. With closeOnAnyAction off, the delegate is dropped
        // without an OnPromptClosed call.
        if (interfaceDelegate != null)
        {
            interfaceDelegate.OnUserInteraction(this, accepted);
        }

        if (closeOnAnyAction)
        {
            Close();
        }
        interfaceDelegate = null;
    }

    protected void Close()
    {
        // The UI stack is popped only when this prompt is on top, so screens layered above it stay
        // in place.
        if (UIStack.instance.currentUI == gameObject)
        {
            UIStack.instance.Pop();
        }
        if (interfaceDelegate != null)
        {
            interfaceDelegate.OnPromptClosed(this);
        }
    }
}
