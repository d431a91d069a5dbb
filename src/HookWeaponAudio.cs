/*
 * Plays hitObstaclesEvent at each point the hook reports through obstacleHitListeners, including
 * end-of-range sticks. It subscribes in Start only when the inherited weapon is a HookWeapon, and
 * unsubscribes in OnDestroy.
 */
using UnityEngine;
using GARNOVO.FMODExtensions;
using FMODUnity;
using FMOD.Studio;

/// <summary>
/// Uses FMOD ([http://www.fmod.org/](http://www.fmod.org/)), a native audio implementation.
/// </summary>
public class HookWeaponAudio : WeaponAudio
{
    [SerializeField] protected FMODEventWrapper    hitObstaclesEvent           ;

    protected HookWeapon       hookWeapon;

    protected override void Start()
    {
        base.Start();

        // Initialized before the subscription, so the event is ready when the first obstacle hit
        // arrives.
        hitObstaclesEvent.Initialize(this.transform);
        hookWeapon = this.weapon as HookWeapon;
        if(hookWeapon != null)
        {
            hookWeapon.obstacleHitListeners += OnObstacleHit;
        }
    }

    protected override void OnDestroy()
    {
        if (hookWeapon != null)
        {
            hookWeapon.obstacleHitListeners -= OnObstacleHit;
        }
        base.OnDestroy();
    }

    void OnObstacleHit(HookWeapon hook, Transform obstacle, Vector3 point, Vector3 normal)
    {
        this.hitObstaclesEvent.StartAt(point, false);
    }
}
