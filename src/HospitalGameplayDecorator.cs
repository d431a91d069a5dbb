/*
 * Once the structure decorator reports that it has finished, this reads the building's floor
 * count, cells per floor and background cells, and then adds gameplay to them. First it enables a
 * random subset of troop spawners on each floor, then it replaces a few cells with victim cells,
 * and finally it calls the decorator's CleanResources. Awake hooks DecorateBuilding to the
 * decorator's endListeners and OnDestroy unhooks it. Every step indexes the shared cells array as
 * floor * cellsPerFloor + cell, and victim placement writes the new cells back into that array.
 */
using GARNOVO;
using UnityEngine;

public class HospitalGameplayDecorator : MonoBehaviour
{
    /// --------- INSPECTOR EXPOSED FIELDS ---------
    [SerializeField]
    protected BuildingCell[] victimCellPrefabs = new BuildingCell[0];

    /// <summary>
    /// Sets how many floors each victim's spacing reserves, and is also the smallest random step
    /// between the start floors of consecutive victims.
    /// </summary>
    public int minimumFloorsBetweenVictims = 2;

    public int desiredInitialFloor = 3;

    public int maxGeneratorsPerFloor = 3;
    public int minGeneratorsPerFloor;
    public HospitalDecorator structureDecorator;


    protected int numberOfFloors;
    protected int cellsPerFloor;

    // original cells
    protected BuildingCell[] cells = new BuildingCell[0];
    /// <summary>
    /// HospitalLevelRules.LoadDifficultyLevel overwrites this with the level's victim count.
    /// </summary>
    public int numberOfVictims = 3;

    private void Awake()
    {
        if (structureDecorator != null) structureDecorator.endListeners += DecorateBuilding;
    }

    private void OnDestroy()
    {
        if (structureDecorator != null) structureDecorator.endListeners -= DecorateBuilding;
    }

    public void DecorateBuilding()
    {
        if (structureDecorator == null || structureDecorator.structureCreator == null) return;
        numberOfFloors = structureDecorator.structureCreator.numberOfFloors;
        cellsPerFloor = structureDecorator.structureCreator.cellsPerFloor;
        // cells and backgroundCells are the same array object, so the victim cells stored into
        // cells below are also seen through the decorator.
        cells = structureDecorator.backgroundCells;

        // Spawners are set up while cells still holds the original cells, before any of them are
        // replaced by victim cells.
        ConfigureGenerators();

        int victimsCreated;
        PositionVictims(out victimsCreated);

        structureDecorator.CleanResources();
    }

    protected void ConfigureGenerators()
    {
        for (int floor = 0; floor < numberOfFloors; ++floor)
        {
            // The int overload of Random.Range excludes the maximum, so one is added to allow
            // maxGeneratorsPerFloor. Exactly that many spawners on the floor are enabled (or all of
            // them when the floor has fewer), picked at random.
            int generatorsThisFloor = Random.Range(minGeneratorsPerFloor, maxGeneratorsPerFloor + 1);
            if (generatorsThisFloor < 0) continue;
            // Counts every spawner on the floor first, so the pass below knows how many candidates
            // are still left.
            int spawnersLeft = 0;
            for (int i = 0; i < cellsPerFloor; ++i)
            {
                BuildingCell cell = cells[floor * cellsPerFloor + i];
                if (cell != null) spawnersLeft += cell.troopSpawners.Length;
            }

            for (int i = 0; i < cellsPerFloor; ++i)
            {
                BuildingCell cell = cells[floor * cellsPerFloor + i];
                if (cell == null) continue;

                for (int s = 0; s < cell.troopSpawners.Length; ++s)
                {
                    TroopSpawner spawner = cell.troopSpawners[s];

                    // This is selection sampling: a spawner is enabled with probability (spawners
                    // still wanted) / (spawners left). For example, with 4 spawners and 2 wanted,
                    // the first is enabled when Random.Range(0, 4) returns 0 or 1, a 2/4 chance.
                    // Once the wanted count reaches 0, no later spawner can pass.
                    spawner.enabled = Random.Range(0, spawnersLeft--) < generatorsThisFloor;
                    if (spawner.enabled) generatorsThisFloor--;

                    // change their targets so that they generate enemies
                    spawner.army = Army.GetArmy(TeamID.BadBoys);
                }
            }
        }
    }

    protected void PositionVictims(out int victimsCreated)
    {
        victimsCreated = 0;
        if (numberOfVictims == 0) return;

        int highestFloor = numberOfFloors - 1;
        // This is the number of floors the victims' spacing needs. For example, 3 victims with a
        // spacing of 2 need 6 floors.
        int lastPosibleFloor = numberOfVictims * minimumFloorsBetweenVictims;
        // For example, with 10 floors (highest 9) and a span of 6, this is Mathf.Min(3, 3) = 3.
        int desiredFinalFloor = Mathf.Min(desiredInitialFloor, highestFloor - lastPosibleFloor);

        // When the span does not fit below the top floor, the search starts from floor 1 instead.
        if (lastPosibleFloor >= highestFloor)
        {
            lastPosibleFloor = highestFloor - 1;
            desiredFinalFloor = 1;
        }
        int intervalBetweenVictims = Mathf.RoundToInt((highestFloor - desiredFinalFloor) / numberOfVictims);
        // The random value only matters when it exceeds the desired floor. With the default
        // spacing of 2 it is 0 or 1, so a desired floor of 3 stays 3.
        int initialFloor = Mathf.Max(desiredFinalFloor, Random.Range(0, minimumFloorsBetweenVictims));
        // The search below stops before highestFloor, so a victim is never placed on the top
        // floor.
        initialFloor = Mathf.Min(highestFloor - 1, initialFloor);

        for (int v = 0; v < numberOfVictims; ++v)
        {
            bool victimPositioned = false;

            // Floors are searched upward until one cell is accepted. If no floor up to the top has
            // a suitable cell, this victim is skipped and victimsCreated ends up lower.
            for (int floor = initialFloor; !victimPositioned && floor < highestFloor; ++floor)
            {
                // Gives a start index from 1 to cellsPerFloor - 2, because the int overload
                // excludes its maximum. The first and last cells of a floor are never chosen.
                int initialCell = Random.Range(1, cellsPerFloor - 1);
                int cellsRejected = 0;

                // cellsRejected is reset per floor, so each floor tries up to cellsPerFloor - 2
                // cells before the next floor is searched.
                while (cellsRejected < (cellsPerFloor - 2))
                {
                    // Wraps back to cell 1, skipping the last cell, so the scan circles through
                    // the inner cells only.
                    if (initialCell >= cellsPerFloor - 1) initialCell = 1;

                    BuildingCell victimCell = cells[floor * cellsPerFloor + initialCell];

                    if (victimCell != null && victimCell.canHaveTargets)
                    {
                        // A cell is rejected, and the scan moves on, when no victim prefab suits
                        // its connections and floor.
                        GameObject victimPrefab = GetPrefabForConnections(victimCell.connections, victimCell.floor);
                        if (victimPrefab == null)
                        {
                            cellsRejected += 1;
                            initialCell += 1;
                            continue;
                        }
                        // The victim cell is parented and positioned like the cell it replaces,
                        // and is configured with the same floor and cell indices.
                        BuildingCell newCell = victimPrefab.Instantiate<BuildingCell>(true, victimCell.transform.parent);
                        newCell.transform.position = victimCell.transform.position;
                        newCell.ConfigureCell(victimCell.floor, victimCell.cell, 0.5f);

                        cells[floor * cellsPerFloor + initialCell] = newCell;
                        // The original cell is deactivated, not destroyed, and is no longer
                        // referenced by the cells array.
                        victimCell.gameObject.SetActive(false);

                        // this is a safe zone, so no troops should appear here
                        newCell.canHaveTargets = false;
                        victimPositioned = true;
                        victimsCreated += 1;
                        break;
                    }

                    cellsRejected += 1;
                    initialCell += 1;
                }
            }

            if (v < numberOfVictims - 1)
            {
                int remainingVictims = numberOfVictims - v - 1;

                if (remainingVictims == 0) remainingVictims = 1;
                // Integer division truncates before rounding. For example, with highest floor 9,
                // start floor 3 and 2 victims left, the interval is 3, and the next start floor is
                // 3 plus Random.Range(2, 3), which is 5. The step is measured from where the last
                // search began, not from where the victim landed.
                intervalBetweenVictims = Mathf.RoundToInt((highestFloor - initialFloor) / remainingVictims);
                initialFloor += Random.Range(minimumFloorsBetweenVictims, intervalBetweenVictims);
                initialFloor = Mathf.Min(highestFloor - 1, initialFloor);
            }
        }
    }

    protected GameObject GetPrefabForConnections(Directions connections, int floor)
    {
        // Starting at a random index and wrapping means each prefab is tried once, and none is
        // favoured by its position in the array.
        int startingPrefab = Random.Range(0, victimCellPrefabs.Length);

        for (int c = 0; c < victimCellPrefabs.Length; ++c, ++startingPrefab)
        {
            if (startingPrefab >= victimCellPrefabs.Length) startingPrefab = 0;

            BuildingCell cell = victimCellPrefabs[startingPrefab];

            if (!cell.AvailableForFloor(floor, numberOfFloors)) continue;

            // The first prefab that is allowed on this floor and whose connections pass
            // DirectionUtilities.Contains against the cell's connections is returned.
            if (DirectionUtilities.Contains(cell.connections, connections)) return cell.gameObject;
        }

        // This is also the result when victimCellPrefabs is empty, because the loop then never
        // runs.
        return null;
    }
}
