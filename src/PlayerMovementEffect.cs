/*
 * Plays pooled streak animations for jumping, landing and dashing at the reference position. Start
 * builds one pool per assigned prefab, passing 3 to GetPoolForGameObject. Each Show method hands
 * its pool and matching Clear method to PlayEffect. PlayEffect takes a streak from that pool,
 * aligns it with this object and plays it, giving Play the Clear method as its callback. The Clear
 * method returns the streak to the pool it came from.
 */
using UnityEngine;

public class PlayerMovementEffect : MonoBehaviour
{
    [SerializeField] protected Transform referenceTransform;
    public AnimatorStreak landingEffect;
    public AnimatorStreak jumpingEffect;
    public AnimatorStreak dashingEffect;
    public AnimatorStreak dashingAirEffect;

    protected EntityPool<AnimatorStreak> landingPool;
    protected EntityPool<AnimatorStreak> jumpingPool;
    protected EntityPool<AnimatorStreak> dashingPool;
    protected EntityPool<AnimatorStreak> dashingAirPool;

    private void Start()
    {
        // Falls back to this object's transform, so PlayEffect always has a position to read.
        if (referenceTransform == null)
        {
            referenceTransform = transform;
        }

        if (landingEffect != null)
        {
            landingPool = EntityPool<AnimatorStreak>.GetPoolForGameObject(landingEffect.gameObject, 3);
        }

        if (jumpingEffect != null)
        {
            jumpingPool = EntityPool<AnimatorStreak>.GetPoolForGameObject(jumpingEffect.gameObject, 3);
        }

        if (dashingEffect != null)
        {
            dashingPool = EntityPool<AnimatorStreak>.GetPoolForGameObject(dashingEffect.gameObject, 3);
        }

        if (dashingAirEffect != null)
        {
            dashingAirPool = EntityPool<AnimatorStreak>.GetPoolForGameObject(dashingAirEffect.gameObject, 3);
        }
    }

    public void ShowJumpEffect()
    {
        PlayEffect(jumpingPool, ClearJump);
    }

    public void ShowLandingEffect()
    {
        PlayEffect(landingPool, ClearLanding);
    }

    public void ShowDashEffect()
    {
        PlayEffect(dashingPool, ClearDash);

    }

    public void ShowDashAirEffect()
    {
        PlayEffect(dashingAirPool, ClearDashAir);
    }

    protected void PlayEffect(EntityPool<AnimatorStreak> pool, System.Action<AnimatorStreak> callOnEnd)
    {
        // A prefab that was not assigned leaves its pool null, so that effect is skipped without
        // error.
        if (pool == null)
        {
            return;
        }

        AnimatorStreak effect = pool.Create();
        // Copies this object's x axis onto the streak, so the streak points the same way.
        effect.transform.right = transform.right;

        effect.Play(referenceTransform.position, callOnEnd);
    }

    protected void ClearJump(AnimatorStreak streak)
    {
        // Each Clear method is tied to one pool and must match the pool PlayEffect drew the streak
        // from.
        if (streak != null && jumpingPool != null)
        {
            jumpingPool.Destroy(streak);
        }
    }

    protected void ClearLanding(AnimatorStreak streak)
    {
        if (streak != null && landingPool != null)
        {
            landingPool.Destroy(streak);
        }
    }

    protected void ClearDash(AnimatorStreak streak)
    {
        if (streak != null && dashingPool != null)
        {
            dashingPool.Destroy(streak);
        }
    }

    protected void ClearDashAir(AnimatorStreak streak)
    {
        if (streak != null && dashingAirPool != null)
        {
            dashingAirPool.Destroy(streak);
        }
    }
}
