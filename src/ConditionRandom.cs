/*
 * Passes with probability threshold; for example, 0.5 passes about half the time.
 */
using UnityEngine;

public class ConditionRandom : ICondition
{
    public float threshold = 0.5f;

    public override bool Test()
    {
        float chance = Random.Range(0.0f, 1.0f);

        return chance < threshold;
    }
}
