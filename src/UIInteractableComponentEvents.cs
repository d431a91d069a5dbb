/*
 * Turns state changes of an interactable into UnityEvents set in the inspector. Normal fires
 * deselect, Hover fires hover, Selected fires select and Pressed fires click; Disabled fires
 * nothing. Update compares against the last state it saw and notifies only on a change. OnEnable
 * notifies once with the current state, so listeners receive it again after every enable.
 */
using UnityEngine;
using UnityEngine.Events;

public class UIInteractableComponentEvents : MonoBehaviour {
    [SerializeField] protected UIInteractableComponent interactable;
    [SerializeField] protected UnityEvent selectEvent;
    [SerializeField] protected UnityEvent deselectEvent;
    [SerializeField] protected UnityEvent clickEvent;
    [SerializeField] protected UnityEvent hoverEvent;

    protected UIInteractableComponent.State currentState;

    void OnEnable() {
        if (interactable != null) {
            currentState = interactable.state;
        }
        NotifyState(currentState);
    }

    void Reset() {
        if (interactable == null) {
            interactable = GetComponent<UIInteractableComponent>();
        }
    }

    void Update() {
        if (interactable.state == currentState) {
            return;
        }

        // Only a change reaches NotifyState, so a state that stays the same fires its event just
        // once.
        NotifyState(interactable.state);
    }

    void NotifyState(UIInteractableComponent.State currentState_) {
        // The new state is stored before the events run, so a listener that changes the state
        // again is caught by the next Update.
        currentState = currentState_;
        switch (currentState) {
            case UIInteractableComponent.State.Normal: {
                deselectEvent.Invoke();
                break;
            }
            case UIInteractableComponent.State.Hover: {
                hoverEvent.Invoke();
                break;
            }
            case UIInteractableComponent.State.Selected: {
                selectEvent.Invoke();
                break;
            }
            case UIInteractableComponent.State.Pressed: {
                clickEvent.Invoke();
                break;
            }
            default: {
                break;
            }
        }
    }
}
