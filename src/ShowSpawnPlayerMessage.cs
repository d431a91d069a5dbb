/*
 * Shows a short label of P plus the player's ID over each newly spawned player for 3 seconds. The
 * labels come from a pool built from spawnMessageUI with room for 3.
 */
using UnityEngine;

public class ShowSpawnPlayerMessage : MonoBehaviour
{
    public GameObject spawnMessageUI;
    protected EntityPool<ContextualMessage> messagePool;

    // Start is called before the first frame update
    void Start()
    {
        PlayerActionManager.playerSpawnedListeners += OnPlayerSpawned;
        messagePool = EntityPool<ContextualMessage>.GetPoolForGameObject(spawnMessageUI, 3 /* maximum amount of players */);
    }

    private void OnDestroy()
    {
        PlayerActionManager.playerSpawnedListeners -= OnPlayerSpawned;
    }

    protected void OnPlayerSpawned(PlayerActionManager player)
    {
        ContextualMessageSystem.ShowCustomMessage("P" + player.playerID, player.transform, messagePool, 3f /* secondsToDie */, MessageMood.Normal);
    }
}
