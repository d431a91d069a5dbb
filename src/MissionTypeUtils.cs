/*
 * Bit-flag helpers for `Mission.MissionType`, plus named combinations of its values.
 */
using UnityEngine;

public class MissionTypeUtils
{
    public const Mission.MissionType None = (Mission.MissionType) 0;
    /// <summary>
    /// Combines the listed mission types into one mask.
    /// </summary>
    public const Mission.MissionType All = Mission.MissionType.DefendSupplies | Mission.MissionType.DestroyIRS | Mission.MissionType.Sewers | Mission.MissionType.EnemyHive | Mission.MissionType.BlackGateBuilding | Mission.MissionType.ElectricField | Mission.MissionType.Outskirts | Mission.MissionType.Hospital | Mission.MissionType.Bank | Mission.MissionType.Slaughterhouse | Mission.MissionType.ClearNeighbourhood | Mission.MissionType.FinalBoss | Mission.MissionType.Map;

    public const Mission.MissionType CommonMissions = Mission.MissionType.DefendSupplies | Mission.MissionType.DestroyIRS | Mission.MissionType.ElectricField | Mission.MissionType.Hospital | Mission.MissionType.Bank | Mission.MissionType.Slaughterhouse;

    public static Mission.MissionType GetComplimentary(Mission.MissionType missionTypes)
    {
        // `~` flips every bit of the underlying integer, so the result also sets bits that no
        // listed type uses.
        return (~missionTypes);
    }

    public static bool AreEqual(Mission.MissionType a, Mission.MissionType b)
    {
        return (a == b);
    }

    public static bool Contains(Mission.MissionType a, Mission.MissionType b)
    {
        // True when every bit of `b` is in `a`; an empty `b` always passes.
        return (a & b) == b;
    }

    public static bool ContainsAny(Mission.MissionType a, Mission.MissionType b)
    {
        // An empty `b` counts as a match; otherwise `a` and `b` must share at least one bit.
        // Example: `DefendSupplies|Bank` against `Bank|Sewers` gives true.
        return AreEqual(b, None) || (a & b) != None;
    }

    public static bool ContainsOnlyOne(Mission.MissionType a)
    {
        int l = (int) a;
        // `l & (l - 1)` clears the lowest set bit, so the result is zero only for a single bit.
        // Example: 4 & 3 = 0 gives true, but 6 & 5 = 4 gives false. Zero is excluded.
        return (l != 0) && ((l & (l - 1)) == 0);
    }
}
