using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Generic player trigger to add interactive capabilities to non-scriptable objects (using UnityEvents)
/// </summary>
public class GenericPlayerInteractable : MonoBehaviour, IPlayerInteractable
{
    public UnityEvent interactionEvents;

    /// <summary>
    /// Always reports the interaction as handled; an unassigned event field would throw here.
    /// </summary>
    public bool UseByPlayer(PlayerActionManager player)
    {
        interactionEvents.Invoke();

        return true;
    }
}
