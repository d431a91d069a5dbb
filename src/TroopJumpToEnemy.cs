using TheraBytes.BetterUi;
using System;

/// <summary>
/// Picks a random detected target and asks the ledge climber to jump to it, but only while the
/// troop is Moving or Chasing.
/// </summary>
public class TroopJumpToEnemy : UnityEngine.MonoBehaviour {
    public TargetsRangeDetector enemiesDetector;
    public LedgeClimber ledgeClimber;
    public Troop troop;

    private void OnEnable() {
        if (enemiesDetector != null) {
            enemiesDetector.listeners += OnEnemyDetected;
        }
    }

    private void OnDisable() {
        if (enemiesDetector != null) {
            enemiesDetector.listeners -= OnEnemyDetected;
        }
    }

    protected void OnEnemyDetected(TargetsRangeDetector detector) {
        if (troop == null || detector.targetsDetected == 0) {
            return;
        }

        // Range with int bounds excludes the maximum, so i stays within 0..targetsDetected-1.
        int i = UnityEngine.Random.Range(0, detector.targetsDetected);
        JumpTowardsEnemy(detector.targets[i]);
    }

    protected void JumpTowardsEnemy(Damageable candidateVictim) {
        if (ledgeClimber == null || candidateVictim == null) {
            return;
        }

        if ((troop.troopState != TroopState.Chasing) && (troop.troopState != TroopState.Moving)) {
            return;
        }

        ledgeClimber.ClimbTo(candidateVictim.transform.position, true);
    }
}
