using GARNOVO;
using UnityEngine;

/// <summary>
/// Wraps a particle streak so it can be handled as a recyclable object.
/// </summary>
[RequireComponent(typeof(ParticlesStreak))]
public class RecyclableStreak : RecyclableObject
{
    [SerializeField] protected ParticlesStreak streak;

    private void Start()
    {
        if(streak != null)
        {
            // Clears the streak's own recycle pool at start and on destroy.
            streak.SetRecyclePool(null);
        }
    }

    private void OnDestroy()
    {
        if(streak != null)
        {
            streak.SetRecyclePool(null);
        }
    }

    private void Reset()
    {
        if (streak == null)
        {
            streak = GetComponent<ParticlesStreak>();
        }
    }

    /// <summary>
    /// Recycles this whole object, called by the streak once it has run. The streak, which turned
    /// itself off, is turned on again while inactive, so it streaks when the pool hands it out.
    /// </summary>
    protected void RecycleStreak(ParticlesStreak streak)
    {
        Recycle();
        streak.enabled = true;
    }
}
