/*
 * A clip loader that can begin unloaded, with optionally randomized timer progress, and whose
 * timers advance only after initialDelay seconds of InGameTime have passed. It starts with the
 * attack unavailable, since InitializeLoad ends by clearing attackLoaded and Start no longer marks
 * it ready.
 */
using UnityEngine;

/// <summary>
/// WeaponClipLoader with an initial delayed.
/// </summary>
public class WeaponDelayedClipLoader : WeaponClipLoader
{
    [Tooltip("Start unloaded, so the weapon needs to be reloaded before shooting")]
    [SerializeField]
    protected bool startUnloadaed;

    [Tooltip("If it starts unloaded, the current loading time can be randomized")]
    [SerializeField]
    protected bool randomStartLoadTime;

    [Header("Delay")]
    public float              initialDelay = 1f;
    
    protected override void Awake()
    {
        base.Awake();

        batchLoaded = !startUnloadaed;
        attackLoaded = !startUnloadaed;

        // base.Awake already ran this override once; this second run repeats the random timer
        // start and clears attackLoaded after the flags above.
        InitializeLoad();
    }



    /// <summary>
    /// Fills the clip like the base version, but leaves the batch state to Awake and clears the
    /// shot cooldown.
    /// </summary>
    public override void InitializeLoad()
    {
        if(usesPerBatch <= 0) usesPerBatch = numberOfUses;
        if(currentNumberOfUses <= 0) currentNumberOfUses = totalUsesLeft < 0 ? usesPerBatch : Mathf.Min(totalUsesLeft, usesPerBatch);

        if(startUnloadaed && randomStartLoadTime)
        {
            currentTimeBetweenAttacks = Random.Range(0f, timeBetweenAttacks);
            currentReloadTime =              Random.Range(0f, batchReloadTime);
        }

        attackLoaded = false;
    }

    protected override void Start()
    {
        
    }

    protected override void Update()
    {
        if(!attackAvailable)
        {
            float deltaTime = InGameTime.deltaTime;

            // initialDelay itself is counted down, so the delay is spent once and later waits skip
            // it.
            initialDelay -= deltaTime;
            if(initialDelay > 0) return;


            base.Update();
        }
        
    }
}
