/*
 * Builds a discrete level distribution from variationCurve's keys and spawns waves from it. Start
 * evaluates the curve at each key time, scales the values so they sum to 1, turns each key time
 * truncated to an int into level plus that offset, and sorts entries by falling weight.
 * GenerateWave first checks that some level with positive weight has troop types. It then draws
 * levels by cumulative weight and creates troops until numberOfTroops exist.
 */
using Lorlania.Utility;
using System.Collections.Generic;
using UnityEngine;

public class RandomWaveGenerator : MonoBehaviour
{
    [UnityEngine.Serialization.FormerlySerializedAs("troopGenerator")]
    public TroopSpawner troopSpawner;
    public int level = 3;
    public AnimationCurve variationCurve = new AnimationCurve(
        new Keyframe(-1f, 0f, 0f, 1f),
        new Keyframe(0f, 1f, 1f, -1f),
        new Keyframe(1f, 0f, -1f, 0f));

    protected List<Pair<float, int>> distributionsByLevels = new List<Pair<float, int>>();

    protected void Start()
    {
        float total = 0f;
        for (int i = 0; i < variationCurve.keys.Length; i++) {
            var key = variationCurve.keys[i];
            // With the default keys at -1, 0 and 1, the values are 0, 1 and 0, so after scaling
            // only level 3 (with level 3) has weight.
            float evaluated = variationCurve.Evaluate(key.time);
            total += evaluated;
            distributionsByLevels.Add(new Pair<float, int>(evaluated, (int)key.time));
        }

        total = 1f / total;
        for (int i = 0; i < distributionsByLevels.Count; i++) {
            distributionsByLevels[i].First *= total;
            distributionsByLevels[i].Second += level;
        }
        distributionsByLevels.Sort((x, y) => {
            if (x.First > y.First) return -1;
            if (x.First < y.First) return 1;

            return 0;
        });
    }

    public void GenerateWave()
    {
        GenerateWave(5);
    }

    public void GenerateWave(int numberOfTroops)
    {
        TroopManager troopManager = TroopManager.instance;
        // With no entries, GetRandomLevel always returns level, so only that level needs troop
        // types.
        bool anyTroops = distributionsByLevels.Count == 0 && troopManager.GetTroopsTypeByLevel(level).Count > 0;
        for (int i = 0; i < distributionsByLevels.Count && !anyTroops; i++) {
            if (distributionsByLevels[i].First > 0f &&
                troopManager.GetTroopsTypeByLevel(distributionsByLevels[i].Second).Count > 0) {
                anyTroops = true;
            }
        }
        if (!anyTroops) {
            return;
        }
        // i grows only when a troop is made, so a level with no troop types is redrawn; at least
        // one drawable level has troop types, so the loop ends.
        for (int i = 0; i < numberOfTroops;) {
            List<TroopType> troops = troopManager.GetTroopsTypeByLevel(GetRandomLevel());
            if (troops.Count > 0) {
                TroopType type = troops[Random.Range(0, troops.Count)];
                troopSpawner.CreateTroop(type);
                i++;
            }
        }
    }

    protected int GetRandomLevel()
    {
        // Walks the cumulative weights; the fallback to level covers a draw left above the final
        // sum by rounding, or an empty list.
        float level = Random.Range(0f, 1f);
        float currentSum = 0f;
        for (int i = 0; i < distributionsByLevels.Count; i++) {
            currentSum += distributionsByLevels[i].First;
            if (level <= currentSum) {
                return distributionsByLevels[i].Second;
            }
        }
        return this.level;
    }
}
