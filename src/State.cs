using UnityEngine;

/// <summary>
/// A state of a state machine built from components: while enabled it checks its transitions each
/// frame, in order, and the first one triggered disables this state and enables its target.
/// </summary>
public class State : MonoBehaviour
{
    public StateTransition[] transitions = new StateTransition[0];

    private void Update()
    {
        for (int i = 0; i < transitions.Length; i++)
        {
            if (transitions[i] != null && transitions[i].IsTriggered(this))
            {
                return;
            }
        }
    }
}
