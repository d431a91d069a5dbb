using UnityEngine;

/// <summary>
/// Plays a Damageable's hits and death on an animator: TR_Impact on each damage that takes
/// health, B_Alive off when it dies.
/// </summary>
public class DamageableAnimator : MonoBehaviour
{
    public Animator animator;

    [SerializeField]
    protected Damageable mDamageable;

    /// <summary>
    /// Setting it moves the damage and death subscriptions to the new Damageable and shows whether
    /// it is alive.
    /// </summary>
    public Damageable damageable
    {
        get
        {
            return mDamageable;
        }
        set
        {
            if (mDamageable != null)
            {
                mDamageable.listenersDamage -= OnEntityDamaged;
                mDamageable.listeners -= OnEntityDead;
            }

            mDamageable = value;

            if (mDamageable != null)
            {
                mDamageable.listenersDamage += OnEntityDamaged;
                mDamageable.listeners += OnEntityDead;
                SetAlive(!mDamageable.isDead);
            }
        }
    }

    private void Start()
    {
        // Sends a Damageable assigned in the inspector through the setter, once.
        damageable = mDamageable;
    }

    private void OnDestroy()
    {
        damageable = null;
    }

    protected void OnEntityDamaged(Damageable damaged, int amount, Vector3 impactPoint, Vector3 damageDirection)
    {
        if (amount != 0 && animator != null && animator.isActiveAndEnabled)
        {
            animator.SetTrigger(HashedParameters.TR_IMPACT);
        }
    }

    protected void OnEntityDead(Damageable damaged)
    {
        SetAlive(false);
    }

    protected void SetAlive(bool alive)
    {
        if (animator != null && animator.isActiveAndEnabled)
        {
            animator.SetBool(HashedParameters.B_ALIVE, alive);
        }
    }
}
