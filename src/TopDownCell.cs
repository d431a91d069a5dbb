/*
 * Describes one cell of the top-down city grid: its type, its road connection shape and open
 * sides, its grid coordinates and the range of areas it may appear in. ConfigureCell stores the
 * coordinates and tints the ground sprite through a shader property whose ID is cached in the
 * static ShitFactorID on first use. AvailableAtArea tests an area against the configured range,
 * and LoadDamage passes saved damage to a TopDownCellUpdater on the same object.
 */
using UnityEngine;

public class TopDownCell : MonoBehaviour
{
    public enum CellType
    {
        None = 0,
        Building = 1,
        Road = 2,
        Hive = 3,
        OpenArea = 4,
        Store = 5,
        Mission = 6,
		OrbitalCannon = 7,
		BlackGateRoad = 8,
		BlackGateWall = 9,
		BlackGateTurret = 10,
		Trap = 11,
		RewardBuilding = 12
	}

	public enum ConnectionType
    {
        None = 0,
        Linear = 1,
        Corner = 2,
        DeadEnd = 3,
        TShape = 4,
        Cross = 5
    }

    /// <summary>
    /// Bit flags, so one cell can list several open sides at once; AllEntries has all four set.
    /// </summary>
    [System.Flags]
    public enum ConnectionEntry
    {
        None = 0,
        Left = 1 << 0,
        Up = 1 << 1,
        Right = 1 << 2,
        Down = 1 << 3,
    }

    public const ConnectionEntry AllEntries = ConnectionEntry.Left | ConnectionEntry.Up | ConnectionEntry.Right | ConnectionEntry.Down;

    [BitMask(typeof(ConnectionEntry))]
    [SerializeField]
    public ConnectionEntry entries;

	[SerializeField]
	protected int minimumAreaID = 0;

	[Tooltip("The sprite renderer that will be changed when loading colors for different areas")]
	[SerializeField]
	protected SpriteRenderer groundSpriteRenderer;

	/// <summary>
	/// Grid coordinates, written only by ConfigureCell.
	/// </summary>
	public int x { get; protected set; }
    public int y { get; protected set; }

    [SerializeField]
    public CellType type;

    [SerializeField]
    public ConnectionType connection = ConnectionType.Linear;

	/// <summary>
	/// Like minimumAreaID, a negative value counts back from the area count in AvailableAtArea.
	/// </summary>
	[SerializeField]
	protected int maximumAreaID = 3;
	

	public void LoadDamage(int damage)
	{
		if (damage == 0)
		{
			return;
		}

		TopDownCellUpdater updater = GetComponent<TopDownCellUpdater>();
		if (updater != null)
		{
			updater.LoadDamage(damage);
		}
	}

    public virtual TopDownCell ConfigureCell(int x_, int y_, int areaID, int maxAreaID, CityDecorator decorator)
    {
		x = x_;
        y = y_;

		if(groundSpriteRenderer != null)
		{
			// Set different color for each madness level
			MaterialPropertyBlock block = new MaterialPropertyBlock();
			groundSpriteRenderer.GetPropertyBlock(block);
			if (ShitFactorID == -1)
			{
				ShitFactorID = Shader.PropertyToID("_ShitFactor");
			}
			// Later areas get lower values: with maxAreaID 4, area 0 gives 0.75 and area 3 gives
			// 0.
			block.SetFloat(TopDownCell.ShitFactorID, (1.0f - (float)(areaID + 1) / (float)maxAreaID));
			groundSpriteRenderer.SetPropertyBlock(block);
		}

		return this;
    }

	public bool AvailableAtArea(int areaID, int maxAreaID)
	{
		int calculatedMaximumAreaID = maximumAreaID;
		if (calculatedMaximumAreaID < 0)
		{
			calculatedMaximumAreaID = maxAreaID + calculatedMaximumAreaID;
		}

		int calculatedMinimumAreaID = minimumAreaID;
		if (calculatedMinimumAreaID < 0)
		{
			calculatedMinimumAreaID = maxAreaID + calculatedMinimumAreaID;
		}

		// Inclusive range test, true only when clamping leaves the area unchanged. Example:
		// minimumAreaID 0, maximumAreaID -1 and maxAreaID 4 accept areas 0 to 3.
		return (areaID == Mathf.Clamp(areaID, calculatedMinimumAreaID, calculatedMaximumAreaID));
	}

	/// <summary>
	/// -1 means the ID has not been looked up yet; the first ConfigureCell sets it.
	/// </summary>
	public static int ShitFactorID = -1;
}
