using UnityEngine;
using GARNOVO;

/// <summary>
/// This class handles the behaviour of the Atomic Bomb launcher.
/// </summary>
public class AtomicBombLauncher : MonoBehaviour
{
    [SerializeField]
    protected AtomicBomb atomicBombPrefab;

    /// <summary>
    /// Passed in to the AtomicBomb
    /// </summary>
    [Tooltip("Passed in to the AtomicBomb")]
    public PlayerDetector nukeSafePlayerDetector;

    [SerializeField]
    protected Vector3 missileLaunchPosition;

    /// <summary>
    /// Passed in to the AtomicBomb
    /// </summary>
    [Tooltip("Passed in to the AtomicBomb")]
    public float secondsToExplode = 5;
    /// <summary>
    /// Passed in to the AtomicBomb
    /// </summary>
    [Tooltip("Passed in to the AtomicBomb")]
    public float secondsHazard = 3;
    /// <summary>
    /// Passed in to the AtomicBomb
    /// </summary>
    [Tooltip("Passed in to the AtomicBomb")]
    public float secondsRecover = 6;

    /// <summary>
    /// Avoid situations where the mission has been completed although players haven't exited
    /// </summary>
    [Tooltip("Avoid situations where the mission has been completed although players haven't exited")]
    [SerializeField]
    protected bool avoidLaunchingOnMissionComplete = true;

    /// <summary>
    /// Avoid situations where there are no more waves and the bomb should be launched
    /// </summary>
    [Tooltip("Avoid situations where there are no more waves and the bomb should be launched")]
    [SerializeField]
    protected bool avoidLaunchingOnLastWave = true;

    /// <summary>
    /// The guards below only hold back this call; InternalLaunchBomb launches without them.
    /// </summary>
    public void LaunchBomb()
    {
        // When no LevelManager instance exists, the mission-complete check is not applied.
        if(avoidLaunchingOnMissionComplete && LevelManager.instanceAvailable && LevelManager.instance.isEnded)
        {
            return;
        }
        
        if(avoidLaunchingOnLastWave)
        {
            var incrementalWaveManager = WavesManager.instance as IncrementalWavesManager;
            // The check applies only when the waves manager is incremental, and it blocks once
            // currentWave reaches numberOfWaves.
            if(incrementalWaveManager != null && incrementalWaveManager.currentWave >= incrementalWaveManager.numberOfWaves)
            {					
                return;
            }
        }
        
        InternalLaunchBomb();
    }

    protected void InternalLaunchBomb()
    {
        if(atomicBombPrefab == null)
        {
            return;
        }

        // Each launch creates a new bomb and copies the launcher's settings onto it before
        // LaunchBomb starts the timer.
        AtomicBomb atomicBomb = GameObjectUtils.Instantiate<AtomicBomb>(atomicBombPrefab.gameObject);
        atomicBomb.missileLaunchPosition = missileLaunchPosition;
        atomicBomb.nukeSafePlayerDetector = nukeSafePlayerDetector;
        atomicBomb.secondsToExplode = secondsToExplode;
        atomicBomb.secondsHazard = secondsHazard;
        atomicBomb.secondsRecover = secondsRecover;
        atomicBomb.LaunchBomb();
    }
}
