/*
 * Lets a living player revive this component's player after a KO. When the player dies, a KO
 * marker made once from a prefab, then reused, is placed on and parented to the fallen player.
 * UseByPlayer or Revive then trades part of the reviver's health for the fallen player's return,
 * grants brief invincibility and hides the marker.
 */
using GARNOVO;
using UnityEngine;

public class RespawnPlayer : MonoBehaviour, IPlayerInteractable
{
    public PlayerActionManager player;

    public GameObject playerKOUIPrefab;
    protected GameObject playerKOUIObject;

    public float healthRatioPenalty = 0.5f;
    public float healthRatioRecovered = 0.5f;
    public int minimunHealthToRevive = 2;
    public float invincibilityTimeAfterRespawn = 1f;

    public enum ReviveResult
    {
        Success,
        NotEnoughHealth,
        Fail
    }

    // Start is called before the first frame update
    void Start()
    {
        if(player == null)
        {
            player = GetComponent<PlayerActionManager>();
        }

        if(player != null)
        {
            Damageable damageable = player.damageable;
            if (damageable != null)
            {
                damageable.listeners += OnPlayerDead;
            }
        }
    }

    private void OnDestroy()
    {
        if (player == null)
        {
            return;
        }

        Damageable damageable = player.damageable;
        if (damageable != null)
        {
            damageable.listeners -= OnPlayerDead;
        }
    }

    protected void OnPlayerDead(Damageable damageable)
    {
        PlayerActionManager playerKO = damageable.GetComponent<PlayerActionManager>();
        if(playerKO == null)
        {
            return;
        }

        // The marker is created on the first death only, and later deaths move and reactivate the
        // same object.
        if (playerKOUIObject == null && playerKOUIPrefab != null)
        {
            playerKOUIObject = GameObjectUtils.Instantiate(playerKOUIPrefab, true);
        }

        if(playerKOUIObject != null)
        {
            playerKOUIObject.transform.position = playerKO.transform.position;
            playerKOUIObject.transform.parent = playerKO.transform;
            playerKOUIObject.SetActive(true);

            PlayerUIForKO playerKOUI = playerKOUIObject.GetComponent<PlayerUIForKO>();
            if(playerKOUI != null)
            {
                playerKOUI.kodPlayer = playerKO;
            }
        }
    }

    public bool UseByPlayer(PlayerActionManager player)
    {
        // NotEnoughHealth and Fail both return false here.
        ReviveResult result = Revive(player);
        return result == ReviveResult.Success;
    }

    public ReviveResult Revive(PlayerActionManager reviver)
    {
        // Fails when a player revives itself or when the target is missing or not dead, and,
        // below, when the reviver is missing or dead.
        if (player == reviver || player == null || player.damageable == null || player.damageable.isDead == false)
        {
            return ReviveResult.Fail;
        }

        if(reviver == null || reviver.damageable == null || reviver.damageable.isDead == true)
        {
            return ReviveResult.Fail;
        }

        Damageable reviverDamageable = reviver.damageable;
        // A reviver below minimunHealthToRevive gets NotEnoughHealth rather than Fail, for example
        // 1 health against the default of 2.
        if (reviverDamageable.health < minimunHealthToRevive)
        {
            return ReviveResult.NotEnoughHealth;
        }

        Damageable defeatedDamageable = player.damageable;

        // Both amounts come from the reviver's health. With 7 health and both ratios at 0.5, the
        // fallen player returns with 3 and the reviver loses 3, and the Max keeps the return at
        // least 1.
        int healthRecovered = Mathf.FloorToInt(reviverDamageable.health * healthRatioRecovered);
        healthRecovered = Mathf.Max(healthRecovered, 1);
        player.ReviveWithHealth(healthRecovered);

        int healthLost = Mathf.FloorToInt(reviverDamageable.health * healthRatioPenalty);
        reviverDamageable.ModifyHealth(-healthLost, reviver.transform);

        // Uses the player's own invincibility component when it has one, otherwise the static
        // helper on its Damageable.
        DR_TemporaryInvincible dr = player.GetComponentInChildren<DR_TemporaryInvincible>();
        if(dr != null)
        {
            dr.ActivateInvincibility(invincibilityTimeAfterRespawn);
        }
        else
        {
            DR_TemporaryInvincible.SetInvincibleForTime(defeatedDamageable, invincibilityTimeAfterRespawn);
        }

        if (playerKOUIObject != null)
        {
            playerKOUIObject.SetActive(false);
        }

        return ReviveResult.Success;
    }
}
