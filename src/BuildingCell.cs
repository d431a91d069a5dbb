/*
 * Positions and decorates one cell of a generated building floor. ConfigureCell stores the cell's
 * floor and cell index and randomly thins its prop groups. AvailableForFloor checks a floor
 * against a range whose negative ends count down from the floor count. SetConnections shows or
 * hides wall props and mirrors or shifts the cells at a floor's two ends. SetConnections reads the
 * cell index that ConfigureCell stores, so it should run after it.
 */
using UnityEngine;
using GARNOVO;
using GARNOVO.UnityEditor;

public class BuildingCell : MonoBehaviour
{
	public const Placement AllPlacement = Placement.Interior | Placement.Exterior | Placement.Roof;
	[System.FlagsAttribute]
	public enum Placement
	{
		None		= 0,
		Interior	= 1 << 0,
		Exterior	= 1 << 1,
		Roof		= 1 << 2
	}
	public enum CellType
	{
		Background,
		Wall,
		Ground,
		Elevator
	}
	[IntRange(-1, 100)]
	public IntRange validFloorsRange;
	[HideInInspector]
	public CellType type;
	[HideInInspector][SerializeField]
	public float effectiveWidth;
	[HideInInspector][SerializeField]
	public bool canHaveTargets;

	[HideInInspector][SerializeField]
	public Placement placement = Placement.Interior;
	[HideInInspector]
	public Directions connections = Directions.Left|Directions.Right;
	[SerializeField]
	public GameObject[] propsParents = new GameObject[0];

	protected TroopSpawner[] mTroopSpawners = new TroopSpawner[0];
	[HideInInspector][SerializeField]
	public Vector3 positionForTargets = Vector3.zero;

	public TroopSpawner[] troopSpawners { get { return mTroopSpawners; } protected set { mTroopSpawners = value; } }
	public int floor { get; set; }
	public int cell { get; set; }

	void Start()
	{
		troopSpawners = GetComponentsInChildren<TroopSpawner>();
	}

	public virtual void ConfigureCell(int floor_, int cell_, float propsRatio_)
	{
		this.floor = floor_;
		this.cell = cell_;

		// Walls keep their props here, because SetConnections sets their visibility from the
		// wall's position instead.
		if(type == CellType.Wall) return;

		for(int i = 0; i < propsParents.Length; ++i)
		{
			GameObject props = propsParents[i];
			// Only groups that are still active are rolled, and each is kept with probability
			// propsRatio_, so a ratio of 0 hides them all.
			if(props != null && props.activeInHierarchy)
			props.SetActive(Random.value < propsRatio_);
		}
	}

	public bool AvailableForFloor(int floor, int maxFloors)
	{
		// A negative bound counts back from maxFloors: with maxFloors 10 and a range of 2 to -1,
		// floors 2 to 9 pass.
		int min = validFloorsRange.min < 0 ? maxFloors + validFloorsRange.min : validFloorsRange.min;
		int max = validFloorsRange.max < 0 ? maxFloors + validFloorsRange.max : validFloorsRange.max;

		return floor >= min && floor <= max;
	}

	public virtual void SetConnections(BuildingDecorator decorator, Directions connections)
	{
		if(type == CellType.Wall)
		{
			bool leftWall = cell == 0 || cell == 1 || cell == decorator.cellsPerFloor - 1;
			for(int i = 0; i < propsParents.Length; ++i)
			{
				GameObject props = propsParents[i];
				if(props != null) props.SetActive(leftWall);
			}
		}

		Vector3 position = transform.position;

		//put offset for special situations like boat with ladder
		if(ContainsPlacement(Placement.Exterior) && effectiveWidth != 0)
		{
			// The first cell with a positive width, or the last cell with a negative one, moves
			// left by that width, so a width of -2 on the last cell moves it 2 to the right.
			if((cell == 0 && effectiveWidth > 0.0f) || (cell == decorator.cellsPerFloor - 1 && effectiveWidth < 0.0f))
			{
				position.x -= effectiveWidth;
			}
		}

		if(cell == 0)
		{
			if(type == CellType.Ground || DirectionUtilities.Contains(connections, Directions.Left|Directions.Right) || connections == Directions.None)
			{
				if(type != CellType.Wall)
				{
					transform.localScale = new Vector3(-1, 1, 1);

					Vector3 size = GameObjectUtils.SizeOfGameObject(gameObject);
					position.x += size.x;
				}
			}
		} else if(cell == decorator.cellsPerFloor - 1) {
			if(type == CellType.Wall)
			{
				Vector3 size = GameObjectUtils.SizeOfGameObject(gameObject);
				position.x -= size.x;
			}
		}
		
		transform.position = position;
	}

	public bool ContainsPlacement(Placement placement_)
	{
		return (placement & placement_) == placement_;
	}
}
