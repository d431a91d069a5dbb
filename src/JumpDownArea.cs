/*
 * Lets a collider drop through an area by telling Physics2D to ignore collisions between it and
 * the listed colliders. Collisions are restored for every collider on an object that leaves the
 * trigger.
 */
using UnityEngine;

public class JumpDownArea : MonoBehaviour
{
    #region Variables
    public Collider2D[] collidersToIgnore = new Collider2D[0];
    public bool canBeCrossed = true;
    #endregion

    #region MonoBehaviour
    void Reset()
    {
        // When reset in the editor, an empty list defaults to the Collider2D components on this
        // object.
        if (collidersToIgnore == null || collidersToIgnore.Length == 0)
        {
            collidersToIgnore = GetComponents<Collider2D>();
        }
    }
    #endregion

    public virtual void JumpDown(Collider2D colliderGoingThrough)
    {
        if(colliderGoingThrough == null || !canBeCrossed)
        {
            return;
        }

        // Nothing is ignored while canBeCrossed is false or the collider is null.
        for (int i = 0; i < collidersToIgnore.Length; i++)
        {
            Physics2D.IgnoreCollision(colliderGoingThrough, collidersToIgnore[i], true);
        }
    }

    public virtual void OnTriggerExit2D(Collider2D other)
    {
        // Restores every collider on the leaving object, not only the one that passed through.
        Collider2D[] collidersOnObject = other.GetComponents<Collider2D>();
        for (int i = 0; i < collidersOnObject.Length; i++)
        {
            RestoreCollision(collidersOnObject[i]);
        }
    }

    public void RestoreCollision(Collider2D colliderToRestore)
    {
        for (int i = 0; i < collidersToIgnore.Length; i++)
        {
            Physics2D.IgnoreCollision(colliderToRestore, collidersToIgnore[i], false);
        }
    }
}
