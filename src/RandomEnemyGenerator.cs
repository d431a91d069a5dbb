/*
 * Sends troops continuously. StartNextWave starts a coroutine that waits a random interval counted
 * in in-game time and then creates one troop of a random level, repeating until StopSendingTroops
 * runs or the component is disabled. The level comes from evaluating distributionCurve at a
 * uniform point in -1..1 and using that value to interpolate between troopsLevel minus
 * lowestLevelBelow and troopsLevel plus highestLevelAbove.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RandomEnemyGenerator : EnemyGenerator
{
    public int lowestLevelBelow = 2;
    public int troopsLevel = 3;
    public int highestLevelAbove = 2;
    public AnimationCurve distributionCurve = new AnimationCurve(
        new Keyframe(-1f, 0f, 0f, 1f),
        new Keyframe(0f, 1f, 1f, -1f),
        new Keyframe(1f, 0f, -1f, 0f));
    public float timeBetweenTroops = 3f;
    public float timeThreshold = 2f;

    protected float currentTime = 3f;
    protected Coroutine sendingRoutine;

    private void OnDisable()
    {
        StopSendingTroops();
    }

    public override void StartNextWave()
    {
        StartSendingTroops();
    }

    public void StartSendingTroops()
    {
        sendingRoutine = StartCoroutine(InternalSendTroops());
    }

    public void StopSendingTroops()
    {
        if (sendingRoutine != null) {
            StopCoroutine(sendingRoutine);
            sendingRoutine = null;
        }
    }

    public void SendRandomTroop()
    {
        int level = GetRandomLevel();
        List<TroopType> troops = TroopManager.instance.GetTroopsTypeByLevel(level);
        // If no troop type exists at the drawn level, nothing is sent in this cycle.
        if (troops.Count == 0) return;
        troopSpawner.CreateTroop(troops[Random.Range(0, troops.Count)]);
    }

    protected IEnumerator InternalSendTroops()
    {
        while (true) {
            // With the defaults, 3 ± 2 gives a wait of 1 to 5 seconds.
            currentTime = Random.Range(timeBetweenTroops - timeThreshold, timeBetweenTroops + timeThreshold);
            float time = 0f;
            while (time < currentTime) {
                time += InGameTime.deltaTime;
                yield return null;
            }
            SendRandomTroop();
        }
    }

    protected int GetRandomLevel()
    {
        float distribution = distributionCurve.Evaluate(Random.Range(-1f, 1f));
        // With the default curve and levels, the range is 1 to 5: a curve value of 0 gives 1, 0.5
        // gives 3 and 1 gives 5. The result is clamped to 0 through the top level.
        return Mathf.Clamp(Mathf.RoundToInt(Mathf.Lerp(troopsLevel - lowestLevelBelow, troopsLevel + highestLevelAbove, distribution)), 0, troopsLevel + highestLevelAbove);
    }
}
