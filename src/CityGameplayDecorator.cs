/*
 * Assigns gameplay roles to the interactive buildings that a CityStructureCreator has already
 * grouped by area. DecorateLevel goes through the areas in index order and re-sorts
 * MissionManager's mission prefabs before each one. It then takes that area's buildings in a fixed
 * order for missions, hives, reward buildings, stores and cannons, and marks whatever is left as
 * plain buildings. The counts come from MissionManager and from three AnimationCurves read with
 * the area index reversed. The filled nodes are kept per area in the four list arrays, and area
 * 0's reserved first building becomes the final boss at the end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class CityGameplayDecorator : MonoBehaviour
{
    protected int numberOfAreas;
    protected MissionManager missionManager;

    [Tooltip("Number of perk buildings at each area")]
    [SerializeField] protected AnimationCurve perkBuildingsPerArea;
    [SerializeField] protected AnimationCurve storeNumberPerArea;
    [Tooltip("Number of cannons at each area, which increases at one per area towards the center")]
    [SerializeField] protected AnimationCurve cannonBuildingsPerArea;

    /// <summary>
    /// These three-slot arrays are only defaults, because DecorateLevel replaces each per-area
    /// array with one sized to numberOfAreas.
    /// </summary>
    protected List<CityStructureCreator.NodeInfo>[] missionsPerArea = new List<CityStructureCreator.NodeInfo>[3];
    protected List<CityStructureCreator.NodeInfo>[] storesPerArea = new List<CityStructureCreator.NodeInfo>[3];
    protected List<CityStructureCreator.NodeInfo>[] rewardsPerArea = new List<CityStructureCreator.NodeInfo>[3];
    protected List<CityStructureCreator.NodeInfo>[] cannonsPerArea = new List<CityStructureCreator.NodeInfo>[3];

    protected List<CityStructureCreator.NodeInfo>[] interactivePoints = new List<CityStructureCreator.NodeInfo>[3];

    /// <summary>
    /// Passing false returns at once, so the per-area lists keep what an earlier call produced. The
    /// code expects structureCreator.interactiveBuildings to hold at least numberOfAreas lists.
    /// </summary>
    public void DecorateLevel(CityStructureCreator structureCreator, bool dataIsObsolete = true)
    {
        if (!dataIsObsolete)
        {
            return;
        }

        missionManager = MissionManager.instance;
        numberOfAreas = structureCreator.numberOfAreas;
        interactivePoints = structureCreator.interactiveBuildings;

        missionsPerArea = new List<CityStructureCreator.NodeInfo>[numberOfAreas];
        storesPerArea = new List<CityStructureCreator.NodeInfo>[numberOfAreas];
        rewardsPerArea = new List<CityStructureCreator.NodeInfo>[numberOfAreas];
        cannonsPerArea = new List<CityStructureCreator.NodeInfo>[numberOfAreas];

        List<Mission> missionsToPlace = missionManager.GetMissionPrefabsToPlace();
        foreach (Mission mission in missionsToPlace)
        {
            // Resetting the counters makes the sort's tie-breaks start from zero for this level
            // rather than carrying counts over from an earlier decoration.
            mission.plannedAppearances = 0;
        }

        //Determine where to place mission nodes
        for (int i = 0; i < numberOfAreas; i++)
        {
            // The sort runs again for each area because the previous area raised
            // plannedAppearances. Missions that were already placed therefore move behind equally
            // ranked ones that were not.
            SortMissionsByRestrictions(missionsToPlace);

            var currentBuildings = interactivePoints[i];
            int numberOfMissions = missionManager.NumberOfMissionsAtArea(i, numberOfAreas);
            int numberOfHives = missionManager.NumberOfHivesAtArea(i, numberOfAreas);
            int numberOfStores = NumberOfStoresAtArea(i, numberOfAreas);
            int numberOfCannons = NumberOfCannonsAtArea(i, numberOfAreas);

            // The capacity leaves no room for the boss that is later added to area 0, so that list
            // may grow once.
            missionsPerArea[i] = new List<CityStructureCreator.NodeInfo>(numberOfMissions + numberOfHives);

            //Only the center area skips its first building, which holds the final boss
            int currentBuildingIndex = i > 0 ? 0 : 1;
            // This is the cursor into the sorted prefab list. It restarts at 0 for each area, and
            // CreateMissionAt moves it forward.
            int currentMissionPlanned = 0;

            // Each loop also stops when the area runs out of buildings. A short area therefore
            // loses cannons first, then stores, then rewards, then hives.
            for (int j = 0; j < numberOfMissions && currentBuildings.Count > currentBuildingIndex; j++)
            {
                var node = currentBuildings[currentBuildingIndex++];
                node.type = TopDownCell.CellType.Mission;
                // When no remaining prefab is available here, CreateMissionAt returns the enum's
                // zero value and the node is still counted as a mission.
                node.missionType = CreateMissionAt(i, numberOfAreas, missionsToPlace, ref currentMissionPlanned);
                missionsPerArea[i].Add(node);
            }

            for (int j = 0; j < numberOfHives && currentBuildings.Count > currentBuildingIndex; j++)
            {
                var node = currentBuildings[currentBuildingIndex++];
                node.type = TopDownCell.CellType.Mission;
                node.missionType = Mission.MissionType.EnemyHive;
                missionsPerArea[i].Add(node);
            }

            int numberOfRewards = NumberOfPerksAtArea(i, numberOfAreas);
            rewardsPerArea[i] = new List<CityStructureCreator.NodeInfo>(numberOfRewards);

            for (int j = 0; j < numberOfRewards && currentBuildings.Count > currentBuildingIndex; j++)
            {
                var node = currentBuildings[currentBuildingIndex++];
                node.type = TopDownCell.CellType.RewardBuilding;
                rewardsPerArea[i].Add(node);
            }

            storesPerArea[i] = new List<CityStructureCreator.NodeInfo>(numberOfStores);

            for (int j = 0; j < numberOfStores && currentBuildings.Count > currentBuildingIndex; j++)
            {
                var node = currentBuildings[currentBuildingIndex++];
                node.type = TopDownCell.CellType.Store;
                storesPerArea[i].Add(node);
            }
            
            cannonsPerArea[i] = new List<CityStructureCreator.NodeInfo>(numberOfCannons);

            for (int j = 0; j < numberOfCannons && currentBuildings.Count > currentBuildingIndex; j++)
            {
                var node = currentBuildings[currentBuildingIndex++];
                node.type = TopDownCell.CellType.OrbitalCannon;
                cannonsPerArea[i].Add(node);
            }

            //Leftover buildings
            while (currentBuildingIndex < currentBuildings.Count)
            {
                var node = currentBuildings[currentBuildingIndex++];
                node.type = TopDownCell.CellType.Building;
            }
        }

        // The boss is placed after the loop because area 0's loop started at index 1. If area 0
        // has no buildings, no boss is placed.
        var boss = interactivePoints[0];
        if (boss.Count > 0)
        {
            var node = boss[0];
            node.type = TopDownCell.CellType.Mission;
            node.missionType = Mission.MissionType.FinalBoss;
            missionsPerArea[0].Add(node);
        }
    }

    /// <summary>
    /// This scans forward from startingIndex and consumes every prefab it passes, whether or not
    /// that prefab was picked. For example, with [A unavailable, B, C] and index 0, A is skipped, B
    /// is returned and the index becomes 2, so the next call can only return C. Each prefab is
    /// therefore used at most once per area.
    /// </summary>
    protected Mission.MissionType CreateMissionAt(int areaID, int numberOfAreas, List<Mission> missionsToPlace, ref int startingIndex)
    {
        Mission.MissionType selectedMissionType = 0;

        while (startingIndex < missionsToPlace.Count)
        {
            var mission = missionsToPlace[startingIndex];

            if (mission.AvailableAtArea(areaID, numberOfAreas))
            {
                selectedMissionType = mission.missionType;
                mission.plannedAppearances++;
                startingIndex++;
                break;
            }

            startingIndex++;
        }

        return selectedMissionType;
    }

    /// <summary>
    /// Missions with mode Always come first and Blocked ones come last. The rest are ordered by
    /// fewer available areas first, and ties go to the mission with fewer planned appearances.
    /// List.Sort is unstable, so missions that are equal on every key may change order between
    /// calls.
    /// </summary>
    protected void SortMissionsByRestrictions(List<Mission> missionsToPlace)
    {
        missionsToPlace.Sort((a, b) =>
        {
            var mode = a.AppearingMode();
            var otherMode = b.AppearingMode();

            if (mode == otherMode && (mode == Mission.AppearMode.Blocked || mode == Mission.AppearMode.Always))
            {
                return Mathf.Clamp(a.plannedAppearances - b.plannedAppearances, -1, 1);
            }

            if (mode == Mission.AppearMode.Always)
            {
                return -1;
            }
            else if (otherMode == Mission.AppearMode.Always)
            {
                return 1;
            }

            if (mode == Mission.AppearMode.Blocked)
            {
                return 1;
            }
            else if (otherMode == Mission.AppearMode.Blocked)
            {
                return -1;
            }

            int aAreas = a.AreasAvailable(numberOfAreas);
            int bAreas = b.AreasAvailable(numberOfAreas);
            // Only the sign of the difference is kept. For example, aAreas 1 and bAreas 3 give -2,
            // which is clamped to -1, so the more restricted mission a is placed first.
            int sort = Mathf.Clamp(aAreas - bAreas, -1, 1);
            if (sort == 0)
            {
                return Mathf.Clamp(a.plannedAppearances - b.plannedAppearances, -1, 1);
            }

            return sort;
        });
    }

    public int NumberOfPerksAtArea(int areaID, int numberOfAreas)
    {
        // The curve's x is the area index counted from the last area. With 3 areas, area 0 reads
        // the curve at 2 and area 2 reads it at 0. The result is rounded to the nearest integer.
        return Mathf.RoundToInt(perkBuildingsPerArea.Evaluate(numberOfAreas - 1 - areaID));
    }

    public int NumberOfStoresAtArea(int areaID, int numberOfAreas)
    {
        return Mathf.RoundToInt(storeNumberPerArea.Evaluate(numberOfAreas - 1 - areaID));
    }

    /// <summary>
    /// The cannon count uses the same reversed index as the perk and store counts, so the curve's
    /// shape sets how the count changes from the last area toward area 0.
    /// </summary>
    public int NumberOfCannonsAtArea(int areaID, int numberOfAreas)
    {
        return Mathf.RoundToInt(cannonBuildingsPerArea.Evaluate(numberOfAreas - 1 - areaID));
    }
}
