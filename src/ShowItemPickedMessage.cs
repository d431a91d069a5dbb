/*
 * Shows an item message for 2 seconds above each non-null player in a pickup. The static
 * pickedListeners subscription is removed on destroy so the event stops calling this component.
 */
using GARNOVO;
using UnityEngine;

public class ShowItemPickedMessage : MonoBehaviour
{
    private void Start()
    {
        PickableItem.pickedListeners += OnPlayerPickedItem;
    }

    private void OnDestroy()
    {
        PickableItem.pickedListeners -= OnPlayerPickedItem;
    }

    private void OnPlayerPickedItem(PlayerActionManager[] players, PickableItem item)
    {
        for (int i = 0; i < players.Length; ++i)
        {
            PlayerActionManager player = players[i];
            if (player == null)
            {
                continue;
            }

            ContextualMessageSystem.ShowItemMessage(item, player.transform, 2f);
        }
    }
}
