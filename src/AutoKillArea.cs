/*
 * Kills every Damageable of another team that a TargetsRangeDetector reports inside the area.
 * Start gives the detector this area's team and subscribes to its reports, OnDestroy unsubscribes,
 * and Update also forces the detector to recheck every 2 seconds.
 */
using UnityEngine;
using UnityEngine.Events;

public class AutoKillArea : MonoBehaviour
{

    [SerializeField]
    protected TargetsRangeDetector rangeDetector;

    [SerializeField]
    protected TeamID teamID;

    protected float nextForcedUpdate = 2;

    void Start()
    {
        if (rangeDetector != null)
        {
            rangeDetector.teamID = teamID;
            rangeDetector.listeners += OnTargetsDetected;
        }
        // The field starts as a 2-second delay and becomes an absolute time here, so the first
        // forced check comes 2 seconds after Start.
        nextForcedUpdate = (Time.time + nextForcedUpdate);

    }

    protected void OnDestroy()
    {
        if (rangeDetector != null)
        {
            rangeDetector.listeners -= OnTargetsDetected;
        }
    }

    protected void Update()
    {
        if (nextForcedUpdate < Time.time)
        {
            nextForcedUpdate = Time.time + 2;
            if (rangeDetector != null)
            {
                rangeDetector.CheckTargets(true);
            }
        }
    }

    protected void OnTargetsDetected(TargetsRangeDetector detector)
    {
        Damageable[] enemies = rangeDetector.targets;
        int numberOfEnemies = rangeDetector.targetsDetected;

        for (int i = 0; i < rangeDetector.targetsDetected; i = Mathf.Max(-1, i), i++) // With the negative value it seems to recheck the current position for the new enemy
        {  // or set "i" appropriately if some entries "stay" in current position
            Kill(enemies[i]);
            // If a kill makes targetsDetected drop, i moves back by the drop: with 3 targets,
            // killing entry 0 and dropping to 2 turns i into -1, so the increment revisits index
            // 0, which now holds the next target.
            i -= (numberOfEnemies - rangeDetector.targetsDetected);
            numberOfEnemies = rangeDetector.targetsDetected;
        }

    }

    protected void Kill(Damageable damageable)
    {
        // Empty slots and same-team damageables are skipped.
        if (damageable == null || damageable.teamID == teamID)
        {
            return;
        }
        damageable.ForceDeath(null, true);
    }

}
