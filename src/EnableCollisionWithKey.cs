/*
 * When a player enters the trigger, collision between colliderToEnable and the player's collider
 * is ignored if vertical input is zero or below, and enabled if it is above zero. The setting is
 * made only on entry.
 */
using UnityEngine;


public class EnableCollisionWithKey : MonoBehaviour
{
    public Collider2D colliderToEnable;

    #region Unity Events

    void OnTriggerEnter2D(Collider2D other)
    {
        var player = other.GetComponent<PlayerActionManager>();
        if(player != null)
        {
            bool isDownPressed = player.userInput.directionalInput.y <= 0;
            Physics2D.IgnoreCollision(colliderToEnable, other, isDownPressed);
        }
    }
        
    #endregion
}
