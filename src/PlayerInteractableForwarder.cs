/*
 * Forwards a player's use to the IPlayerInteractable found on the referenced component's
 * GameObject. It returns false when the reference or the interface is missing.
 */
using UnityEngine;

public class PlayerInteractableForwarder : MonoBehaviour, IPlayerInteractable 
{
	[SerializeField] protected MonoBehaviour interactable;

	public bool UseByPlayer (PlayerActionManager player)
	{
		if (interactable != null)
		{
			IPlayerInteractable combatSpot = interactable.GetComponent<IPlayerInteractable>();
			if (combatSpot != null)
			{
				return combatSpot.UseByPlayer(player);
			}
		}

		return false;
	}
}
