/*
 * Puts a copy of prefab under each player's transform, at zero local position and identity
 * rotation. When attachOnPlayerJoined is set, Start does this for the players already present and
 * then, through the static playerJoinedListeners, for each player who joins later. OnDestroy
 * removes that listener.
 */
using UnityEngine;
using GARNOVO;

public class AttachObjectToPlayer : MonoBehaviour
{
    [SerializeField]
    protected GameObject prefab;

    [SerializeField]
    protected bool attachOnPlayerJoined = true;

    private void Start()
    {
        if (attachOnPlayerJoined)
        {
            var players = PlayerActionManager.GetPlayers();
            for (int i = 0; i < players.Length; i++)
            {
                AttachToPlayer(players[i]);
            }
            PlayerActionManager.playerJoinedListeners += OnPlayerJoined;
        }
    }

    private void OnDestroy()
    {
        PlayerActionManager.playerJoinedListeners -= OnPlayerJoined;
    }

    void OnPlayerJoined(PlayerActionManager player)
    {
        AttachToPlayer(player);
    }

    public void AttachToPlayer(PlayerActionManager player)
    {
        // Nothing is created for a null player or prefab.
        if (player == null || prefab == null) return;
        
        var go = GameObjectUtils.Instantiate(prefab, true, player.transform);
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
    }
}
