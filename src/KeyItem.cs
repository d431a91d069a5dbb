using UnityEngine;

/// <summary>
/// A collectible key. The picker's components that implement KeyItemInterface are told of it;
/// missions count keys through PickableItem.pickedListeners.
/// </summary>
public class KeyItem : PickableItem
{
    public override void AssignToPlayer(PlayerActionManager player)
    {
        if (player == null)
        {
            return;
        }

        KeyItemInterface[] receivers = player.GetComponentsInChildren<KeyItemInterface>();
        for (int i = 0; i < receivers.Length; i++)
        {
            receivers[i].OnKeyPicked(this, player);
        }
    }
}
