using System.Collections;

/// <summary>
/// Hospital decorators are shared between most stages where a hospital is present, but not in boss stages (whose boss is the director) or random
/// missions.
/// </summary>
public class HospitalDecorator : BuildingDecorator
{
    public BuildingCell[] backgroundCells { get; protected set; }

    public override void CleanResources()
    {
        base.CleanResources();
        backgroundCells = null;
    }

    protected override IEnumerator PerformPass(CellConstructor constructor, BuildingCell.CellType cellType, Directions[][] map, bool updateCells = true)
    {
        IEnumerator result = base.PerformPass(constructor, cellType, map, updateCells);
        // The default cell type pass is the background pass whose cells are kept for later use.
        if (cellType == default(BuildingCell.CellType))
        {
            backgroundCells = cells;
        }
        return result;
    }
}
