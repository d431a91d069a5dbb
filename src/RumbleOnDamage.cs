/*
 * Vibrates the player's controller when the player's Damageable reports death, and on every damage
 * hit too unless onDeathOnly is set. Start takes the Damageable and UserInput from the assigned
 * PlayerActionManager and subscribes the handlers. OnDestroy unsubscribes them.
 */
using UnityEngine;
using GARNOVO;

public class RumbleOnDamage : MonoBehaviour
{
    [SerializeField] protected PlayerActionManager player;

    protected UserInput userInput;
    protected Damageable damageable;

    [SerializeField] protected bool onDeathOnly = true;
    [SerializeField] protected float maxDamage = 15f;
    [SerializeField] protected NumericPair rumbleIntensity = new NumericPair(0.1f, 1.0f);
    [SerializeField] protected NumericPair rumbleDuration = new NumericPair(0.1f, 0.4f);

    private void Start()
    {
        if(player != null)
        {
            damageable = player.damageable;
            userInput = player.userInput;
        }

        if (damageable != null)
        {
            damageable.listeners += OnEntityDead;
            // onDeathOnly is read only here, so changing it later has no effect on the
            // subscriptions.
            if (!onDeathOnly)
            {
                damageable.listenersDamage += OnEntityDamaged;
            }
        }
    }

    private void Reset()
    {
        if(player == null)
        {
            player = GetComponentInParent<PlayerActionManager>();
        }
    }

    private void OnDestroy()
    {
        if (damageable != null)
        {
            // Removing a delegate that was never added does nothing, so both handlers are removed
            // whatever onDeathOnly was.
            damageable.listenersDamage -= OnEntityDamaged;
            damageable.listeners -= OnEntityDead;
        }
    }

    protected void OnEntityDamaged(Damageable damaged, int amount, Vector3 position, Vector3 damageDirection)
    {
        if(amount <= 0)
        {
            return;
        }

        // Int-by-float division gives a float fraction; 6 damage with maxDamage 15 gives 0.4,
        // which is fed to each pair's Lerp.
        float factor = amount / maxDamage;
        float magnitude = rumbleIntensity.Lerp(factor);
        float duration = rumbleDuration.Lerp(factor);

        Rumble(magnitude, duration);
    }

    protected void OnEntityDead(Damageable damaged)
    {
        // A death always uses the top of both ranges.
        Rumble(rumbleIntensity.max, rumbleDuration.max);
    }

    private void Rumble(float magnitude, float duration)
    {
        if(userInput == null)
        {
            return;
        }

        userInput.SetVibration(magnitude, duration);
    }
}
