using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AI.Pathfinding;

public class BuildingStructureCreator : ILevelBuilder {

	/* ================= INSPECTOR CONFIGURABLE PROPERTIES ================= */

	[Tooltip("Number of floors, including base and roof")]
	public int numberOfFloors = 20;

	[Tooltip("Rooms per floor")]
	public int cellsPerFloor = 9;

	[Tooltip("Maximun connections between two consecutive floors")]
	public int maxConnectionBetweenFloors = 2;

	[Tooltip("Largest possible elevator hoistway")]
	public int maximunFloorsForElevator = 0;

	[Tooltip("How many consecutive \"holes\" are needed to place an elevator. Larger also means less probable")]
	public int minimunFloorsForElevator = 2;

	[Tooltip("Once a hole for an elevator is found, probability of finally placing one")]
	[Range(0.0f, 1.0f)]
	public float elevatorRatio = 1f;

	[Tooltip("How easy it is to get the building \"partitioned\" in several almost isolated areas (more internal walls, more maze-like)")]
	[Range(0.0f, 1.0f)]
	public float isolationThreshold = 0.2f;

	[Range(0.0f, 1.0f)]
	public float connectVerticallyOnly = 0.5f;

	[Range(0.0f, 1.0f)]
	public float outsideWallsProbability = 0.5f;

	/* ================= EDITOR RESERVED CELLS ================= */

	[SerializeField]
	public BuildingStructureHelper.ReservedCellInfo[] reservedCells = new BuildingStructureHelper.ReservedCellInfo[0];

	/* ================= MAP INFORMATION ================= */

	/**
	 * Directions in which cells are connected. Array is: map[floor][cell].
	 * Example, for map[1][2]:
	 *          ^
	 *         [1]
	 *          V
	 * < [0] < [2] > [3] >
	 *          ^
	 *         [4]
	 *          V
	 */
	public Directions[][] map = new Directions[ 0 ] [];

	/* ================= LOCKED CELLS/NODES ================= */

	protected HashSet<AIGraphNode> lockedNodes = new HashSet<AIGraphNode>();

	/* ================= NODE ISLANDS ================= */

	/**
	 * In our implementation, areas sharing a side but with no walls between them are considered
	 * as the same node
	 */
	[SerializeField]
	public AIGraphNode[] nodes = new AIGraphNode[ 0 ];

	protected HashSet<AIGraphNode> discardedNodes = new HashSet<AIGraphNode>();

	/**
	 * Scripting optimizations, to avoid creating new objects in functions
	 */
	protected BuildingStructureHelper helper;

	/* ================= UPDATE HELPERS ================= */

	public delegate void StructureCreatorEvent();

	public StructureCreatorEvent endListeners;

	protected float updateInterval = 1f / 30;

	protected float nextUpdateTime = 0;

	public float progress { get; protected set; }

	/* ================= CLOSED AREAS ================= */

	[SerializeField]
	protected BuildingStructureCellGroupReservation cellReservation;

	[Serializable]
	public struct ElevatorPlacement {

		public int floor;
		public int cell;

		public int connectedFloors;

	}

	public int iterations = 4;

	protected ElevatorPlacement[] mElevators = new ElevatorPlacement[0];

	public ElevatorPlacement[] elevators { get { return mElevators; } protected set { mElevators = value; } }

	/* ================= FUNCTIONS ================= */

	public override void CreateLayout () {
		StartCoroutine( RandomizeBuilding() );
	}

	/**
	 * The map functionality:
	 * Building is a matrix of mCellsPerFloor X numberOfFloors
	 * each cell has an int value (0 to 15), where:
	 * 
	 * value & 8 != 0 down is an entry
	 * value & 4 != 0 right is an entry
	 * value & 2 != 0 up is an entry
	 * value & 1 != 0 left is an entry
	 * 
	 * 8 = 1000, 4 = 0100, 2 = 0010, 1 = 0001
	 */
	private IEnumerator RandomizeBuilding () {
		// The seed comes from the tick count and is logged, so passing the same value to InitState
		// reproduces a layout.
		int seed = System.Environment.TickCount;
		UnityEngine.Random.InitState( seed );
		Debug.Log( "DEMOLITION_LEVEL_SEED: " + seed );
		// Set properties for this run
		progress = 0;
		nextUpdateTime = DateTime.Now.Millisecond + updateInterval;
		lockedNodes.Clear();
		// This first pass fills the first quarter of progress. With 20 floors of 9 cells, each
		// cell adds 0.25 / 180, about 0.00139, and the last cell reaches 0.25.
		float progressProportion = ( 1f / 4 ) / ( numberOfFloors * cellsPerFloor );
		int currentCell = 0;
		// Second step: Calculate number of connections for each floor
		map = new Directions[ numberOfFloors ][];
		// Initialize the navigation graph
		nodes = new AIGraphNode [ numberOfFloors * cellsPerFloor ];
		helper = new BuildingStructureHelper( map, nodes, numberOfFloors, cellsPerFloor );
		// Reset key members
		discardedNodes.Clear();
		// Thirds step: Randomly choose a valid cell for each of the connections
		// And at this point compute the directions in which cells are connected
		for ( int i = 0 ; i < numberOfFloors ; ++i ) {
			// The integer Range excludes its upper bound, so this gives 1 to
			// maxConnectionBetweenFloors connections. With the default of 2 that is one or two.
			int connectionsAtThisFloor = UnityEngine.Random.Range( 1, maxConnectionBetweenFloors + 1 );
			Dictionary<int, Directions> cellsToGoUp = new Dictionary<int, Directions>();
			List<int> cellIndices = new List<int>( cellsPerFloor );
			for ( int c = 0 ; c < cellsPerFloor ; ++c ) cellIndices.Add( c );
			for ( int c = 0 ; c < connectionsAtThisFloor ; ++c ) {
				Directions d = Directions.None;
				// Make sure we have at least one connection with previous floor
				if ( c == 0 ) {
					// The first connection on each floor is always open both down and up, so every
					// floor gets at least one vertical link before walls are cut.
					d = Directions.Down | Directions.Up;
				} else {
					if ( UnityEngine.Random.value > 0.5f )
						d |= Directions.Up;
					if ( UnityEngine.Random.value > 0.5f )
						d |= Directions.Down;
				}
				// Select an index
				int index = UnityEngine.Random.Range( 0, cellIndices.Count );
				// The index is drawn before this check. When there are more connections than
				// cells, the extra draws are dropped.
				if ( cellIndices.Count > 0 ) {
					cellsToGoUp[ cellIndices[ index ] ] = d;
					// Each chosen cell is removed from the pool, so no cell gets two vertical
					// entries on the same floor.
					cellIndices.RemoveAt( index );
				}
			}
			map[ i ] = new Directions[ cellsPerFloor ];
			// Now build actual map for this floor
			for ( int c = 0 ; c < cellsPerFloor ; ++c ) {
				Directions d = Directions.Left | Directions.Right;
				if ( cellsToGoUp.ContainsKey( c ) )
					d |= cellsToGoUp[ c ];
				// The roof floor never has its side links cut.
				if ( UnityEngine.Random.value < isolationThreshold && i != numberOfFloors - 1 ) {
					// Cut some connections
					if ( UnityEngine.Random.value < 0.5f )
						d &= ~Directions.Left;
					if ( UnityEngine.Random.value < 0.5f )
						d &= ~Directions.Right;
				}
				// We don't want connections at the roof level
				if ( i == numberOfFloors - 1 )
					d &= ~Directions.Up;
				map[ i ][ c ] = d;
				AIGraphNode node = new AIGraphNode();
				// x holds the cell and y holds the floor. NodeToCellPosition reads the grid
				// coordinates back from this position.
				node.position = new Vector3( c, i, 0 );
				// Nodes are stored floor by floor. With 9 cells per floor, floor 2 cell 3 sits at
				// 3 + 2 * 9 = 21.
				nodes[ c + i * cellsPerFloor ] = node;
				progress = progressProportion * ( currentCell += 1 );
				if ( DateTime.Now.Millisecond > nextUpdateTime ) {
					nextUpdateTime = DateTime.Now.Millisecond + updateInterval;
					yield return null;
				}
			}
		}
		// Add reserved spaces
		helper.SetReservedCells( reservedCells, ref lockedNodes );
		if ( cellReservation != null ) {
			// The reservation hook runs after the editor reservations, so it sees their locked
			// nodes.
			cellReservation.OnCreatorWillStart( this );
		}
		// Fourth step: Disconnect leftmost and rightmost cells of the floor, if there are no connections to up or down
		Directions[] floorMap = map[ 0 ];
		for ( int i = 0 ; i < numberOfFloors ; ++i ) {
			floorMap = map[ i ];
			// On the roof floor this stays None, so only the cell's own vertical links decide
			// whether its walls are removed.
			Directions cellAbove = Directions.None;
			// Stepping by cellsPerFloor - 1 visits only the leftmost and rightmost cells. With 9
			// cells those are 0 and 8.
			for ( int c = 0 ; c < cellsPerFloor ; c += cellsPerFloor - 1 ) {
				// Is cell in side a reserved area?
				AIGraphNode node = helper.NodeAt( i, c );
				// Reserved cells keep the links their reservation set.
				if ( lockedNodes.Contains( node ) ) {
					continue;
				}
				if ( i < numberOfFloors - 1 ) {
					cellAbove = map[ i + 1 ][ c ];
					if ( DirectionUtilities.ContainsAny( cellAbove, Directions.Up | Directions.Down ) ) {
						// Connect side cell
						helper.ConnectCellHorizontally( i, c, Directions.Right | Directions.Left, lockedNodes, true );
						continue;
					}
				}
				// Walls are removed when the roll exceeds outsideWallsProbability, which happens
				// with probability 1 - outsideWallsProbability. This only applies to a side cell
				// with no vertical link in itself or in the cell above.
				if ( UnityEngine.Random.value > outsideWallsProbability &&
					!DirectionUtilities.ContainsAny( cellAbove, Directions.Up | Directions.Down ) &&
					!DirectionUtilities.ContainsAny( floorMap[ c ], Directions.Up | Directions.Down ) ) {

					// Disconnect horizontally and filter reserved areas
					helper.ConnectCellHorizontally( i, c, Directions.Right | Directions.Left, lockedNodes, false );
					// Disconnect square
					floorMap[ c ] = Directions.None;
					// Disconnect nodes
					discardedNodes.Add( helper.NodeAt( i, c ) );
				}
				if ( DateTime.Now.Millisecond > nextUpdateTime ) {
					nextUpdateTime = DateTime.Now.Millisecond + updateInterval;
					yield return null;
				}
			}
		}
		progress = 0.25f;
		// Fifth part: Remove horizontal connections from an isolated area at another part
		// (I didn't design this well and that function must know the node graph only defined now)
		DisconnectHolesFromFloor();
		progress = 0.4f;
		// Sixth part: Find elevator positions and ensure connections between floors at these points
		ClearElevatorEnds();
		progress = 0.6f;
		// Seventh part: Update node connections
		for ( int i = 0 ; i < numberOfFloors ; ++i ) {
			for ( int j = 0 ; j < cellsPerFloor ; ++j ) {
				AIGraphNode node = helper.NodeAt( i, j );
				Directions connections = map[ i ][ j ];
				// Each node rebuilds only its own neighbour list from its map cell, so links are
				// one-way unless both cells open toward each other.
				ConnectNode( node, connections, i, j );
				if ( DateTime.Now.Millisecond > nextUpdateTime ) {
					nextUpdateTime = DateTime.Now.Millisecond + updateInterval;
					yield return null;
				}
			}
		}
		// Eighth part: anything is now disconnected from everything? Let's fix that
		ConnectIsolatedAreas();
		// Remove extra horizontal connections from walls which may appear to be already connected
		CleanCurrentWalls();
		// Ensure elevators
		ClearElevatorEnds();
		progress = 0.95f;
		// Release outside walls as they are not visually as expected
		floorMap = map[ 0 ];
		Directions[] topMap = map[ numberOfFloors - 1 ];
		// Only the floor 0 node is checked for a lock, yet the same column of the roof is cleared
		// too.
		for ( int i = 0 ; i < cellsPerFloor ; ++i ) {
			AIGraphNode node = helper.NodeAt( 0, i );
			if ( lockedNodes.Contains( node ) )
				continue;
			floorMap[ i ] &= ~Directions.Down;
			topMap[ i ] &= ~Directions.Up;
		}
		// Update connections!
		// This update may look repeated from above, but is needed to reflect changes caused by
		// isolated areas connection and wall cleaning
		for ( int i = 0 ; i < numberOfFloors ; ++i ) {
			for ( int j = 0 ; j < cellsPerFloor ; ++j ) {
				AIGraphNode node = helper.NodeAt( i, j );
				Directions connections = map[ i ][ j ];
				ConnectNode( node, connections, i, j );
				if ( DateTime.Now.Millisecond > nextUpdateTime ) {
					nextUpdateTime = DateTime.Now.Millisecond + updateInterval;
					yield return null;
				}
			}
		}
		// Send event
		if ( endListeners != null ) {
			endListeners();
		}
		progress = 1f;
		yield break;
	}

	/* ================= ELEVATORS ================= */

	/**
	 * An elevator will be placed if at least two cells "down" and "up" are identified
	 * and where the difference is not greater than maximunFloorsForElevator (0 means no
	 * limits).
	 * Given the maximun quantity and length of holes, some of them will remain "useless"
	 */
	protected void ClearElevatorEnds () {
		// Get elevator info
		elevators = GetElevatorsPlacement();
		// Ensure top and bottom cell connections
		for ( int i = 0 ; i < elevators.Length ; ++i ) {
			// The bottom cell of a shaft loses Down and keeps Up, then it is locked so later
			// passes leave it alone.
			ElevatorPlacement p = elevators[ i ];
			int floor = p.floor;
			int cell = p.cell;
			// Be sure bottom cell is linked to cell above
			helper.ConnectCellVertically( floor, cell, Directions.Down, lockedNodes, false );
			helper.ConnectCellVertically( floor, cell, Directions.Up, lockedNodes, true );
			lockedNodes.Add( helper.NodeAt( floor, cell ) );
			floor += 1;
			// The bounds check keeps a shaft at the edge of the building from indexing outside the
			// map.
			if ( floor >= 0 && floor < numberOfFloors ) {
				// Cell above this was selected as "down" cell. Keep it.
				map[ floor ][ cell ] |= Directions.Down;
			}
			// Be sure top elevator cell is linked to cell below
			floor = p.floor + p.connectedFloors - 1;
			helper.ConnectCellVertically( floor, cell, Directions.Up, lockedNodes, false );
			helper.ConnectCellVertically( floor, cell, Directions.Down, lockedNodes, true );
			lockedNodes.Add( helper.NodeAt( floor, cell ) );
			floor -= 1;
			if ( floor >= 0 && floor < numberOfFloors ) {
				map[ floor ][ cell ] |= Directions.Up;
			}
		}
	}

	/**
	 * From floor 0. Check every cell whether "up" is activated and follow the consecutive cells
	 * above with an entry up, keeping them open downwards and removing their horizontal connections.
	 * The first cell above without an entry up gets its horizontal connections back.
	 */
	protected void DisconnectHolesFromFloor () {
		// The roof is skipped because no cell can rise above it.
		for ( int f = 0 ; f < numberOfFloors - 1 ; ++f ) {
			Directions[] floorMap = map[ f ];
			// Side cells are skipped here; the wall passes handle them.
			for ( int j = 1 ; j < cellsPerFloor - 1 ; ++j ) {
				AIGraphNode node = helper.NodeAt( f, j );
				// Don't process this node, as we know that it was isolated from anything
				if ( lockedNodes.Contains( node ) )
					continue;
				if ( DirectionUtilities.Contains( floorMap[ j ], Directions.Up ) ) {
					// Check how many cells connect for us
					int consecutiveCount = 1;
					int nextFloor = f + 1;
					// Each cell above that also opens up becomes part of the vertical hole. It
					// gets Down and loses its side links.
					for ( ; nextFloor < numberOfFloors ; ++nextFloor ) {
						if ( DirectionUtilities.Contains( map[ nextFloor ][ j ], Directions.Up ) ) {
							// Floor above has a connection
							map[ nextFloor ][ j ] |= Directions.Down;
							// Disconnect horizontal segments (if any)
							helper.ConnectCellHorizontally( nextFloor, j, Directions.Left | Directions.Right, lockedNodes, false );
						} else {
							// The first cell that does not continue up closes the hole and gets
							// its side links back.
							helper.ConnectCellHorizontally( nextFloor, j, Directions.Left | Directions.Right, lockedNodes, true );
							break;
						}
						consecutiveCount += 1;
					}
					// Check if we could have an useless entry here
					if ( f > 0 && consecutiveCount > 1 ) {
						// floor below us does not have an entry up to us
						if ( !DirectionUtilities.Contains( map[ f - 1 ][ j ], Directions.Up ) ) {
							// scan horizontally if we can disconnect entry down!
							nextFloor = 0;
							// nextFloor is reused here as a cell index.
							for ( ; nextFloor < cellsPerFloor ; ++nextFloor ) {
								if ( nextFloor != j && DirectionUtilities.Contains( floorMap[ nextFloor ], Directions.Down ) ) {
									break;
								}
							}
							if ( nextFloor != cellsPerFloor ) {
								// We've found another cell in that floor that has entry from below, safe to clear
								floorMap[ j ] &= ~Directions.Down;
							}
						}
					}
				}
			}
		}
	}

	/**
	 * 1) Find an isolated area
	 * 2) Find the best points to connect it with another part of the building
	 * It may happen that once linked it with other area, that one gets linked to
	 * the actual one, so repeat process in this case.
	 */
	protected void ConnectIsolatedAreas () {
		List<HashSet<AIGraphNode>> isolatedAreasList;
		// All accesible directions from a node
		const Directions availableDirections = Directions.Left | Directions.Up | Directions.Right | Directions.Down;
		// This constant holds Left and Right, the bits removed when a vertical-only link is
		// rolled.
		const Directions verticalDirections = Directions.Left | Directions.Right;
		// Avoid error where we are unable to connect isolated areas
		bool connectedToSomewhere = false;
		int iterationCount = 0;
		while ( RetrieveIsolatedAreas( out isolatedAreasList ) > 1 ) {
			// An iterations value of 0 or less means no limit. Otherwise the loop runs at most
			// iterations + 1 passes.
			if ( iterationCount > this.iterations && this.iterations > 0 ) {
				break;
			}
			iterationCount += 1;
			// Area 0 is taken as the main part; only the other areas are linked outward.
			for ( int isolatedAreaIndex = 1 ; isolatedAreaIndex < isolatedAreasList.Count ; ++isolatedAreaIndex ) {
				// Get isolated area
				HashSet<AIGraphNode> isolatedArea = isolatedAreasList[ isolatedAreaIndex ];
				List<AIGraphNode> borderNodes = BorderNodes( isolatedArea );
				// Get border candidates
				int nodesCount = borderNodes.Count;
				for ( int i = UnityEngine.Random.Range( 0, 1 ), j = 0 ; j < nodesCount ; ++i, ++j ) {
					// The index wraps so all border nodes are tried once from the start point.
					if ( i == nodesCount ) {
						i = 0;
					}
					AIGraphNode node = borderNodes[ i ];
					if ( lockedNodes.Contains( node ) ) {
						continue;
					}
					Vector3 nodeCoords = NodeToCellPosition( node );
					connectedToSomewhere = false;
					bool settled = false;
					List<AIGraphNode> rejectedNodes = NodesNextTo( node );
					AIGraphNode fallbackNode = null;
					for ( int j2 = 0 ; j2 < rejectedNodes.Count ; ++j2 ) {
						AIGraphNode nextTo = rejectedNodes[ j2 ];
						if ( !isolatedArea.Contains( nextTo ) ) {
							Vector3 nextToPos = NodeToCellPosition( nextTo );
							bool isLocked = lockedNodes.Contains( nextTo );
							// If the next node is locked, only allow the directions it accepts
							Directions allowedDirection = connectedToSomewhere || isLocked ? ConnectionDirectionsForNode( nextTo ) : availableDirections;
							// With probability connectVerticallyOnly, side links are refused. The
							// first unlocked neighbour is then kept as a fallback.
							if ( !connectedToSomewhere && UnityEngine.Random.value < connectVerticallyOnly ) {
								allowedDirection &= ~verticalDirections;
								if ( !isLocked && fallbackNode == null ) {
									fallbackNode = nextTo;
								}
							}
							if ( ConnectCellRestricted( nodeCoords, nextToPos, allowedDirection ) ) {
								settled = true;
								break;
							}
						}
					}
					if ( settled ) {
						break;
					}
					// If no restricted link worked, the fallback is linked with every direction
					// allowed.
					if ( fallbackNode != null ) {
						if ( ConnectCellRestricted( nodeCoords, NodeToCellPosition( fallbackNode ), availableDirections ) ) {
							settled = true;
						}
					}
				}
			}
		}
	}

	/**
	 * Retrieves a list of all isolated groups of nodes
	 * 
	 * Analise time: at least (( numberOfFloors - 2 ) * 2 * cellsPerFloor)
	 */
	protected int RetrieveIsolatedAreas ( out List<HashSet<AIGraphNode>> isolatedAreas ) {
		// Special case, no information supplied
		isolatedAreas = new List<HashSet<AIGraphNode>>();
		// An empty grid returns zero areas with an empty list.
		if ( numberOfFloors == 0 || cellsPerFloor == 0 ) {
			return 0;
		}
		// Create a hashset with all nodes (does not copy values, only references!)
		HashSet<AIGraphNode> unvisitedNodes = new HashSet<AIGraphNode>( nodes );
		// We have a specific HashSet for discarded nodes
		unvisitedNodes.ExceptWith( discardedNodes );
		// Discarded nodes start out visited, so the search stops at them and never expands them.
		HashSet<AIGraphNode> visitedNodes = new HashSet<AIGraphNode>( discardedNodes );
		while ( unvisitedNodes.Count > 0 ) {
			// Visit first element
			AIGraphNode[] graphArray = new AIGraphNode[ unvisitedNodes.Count ];
			unvisitedNodes.CopyTo( graphArray );
			List<AIGraphNode> nodesVisited;
			// The first unvisited node is taken as the seed, in the set's own order.
			HashSet<AIGraphNode> visitedArea = IsolatedAreaWithNode( graphArray[ 0 ], visitedNodes, out nodesVisited );
			// Remove this area from unvisited nodes
			unvisitedNodes.ExceptWith( visitedArea );
			visitedNodes.UnionWith( visitedArea );
			// Group them
			bool grouped = false;
			for ( int i = 0 ; i < isolatedAreas.Count ; ++i ) {
				// We need to add the nodes because this run of the search could have been mixed
				// with unvisited connected groups
				HashSet<AIGraphNode> group = isolatedAreas[ i ];
				// The search also returns visited nodes it touched, so an overlap means this run
				// reaches an earlier group. The two are merged instead of counted twice.
				if ( group.Overlaps( visitedArea ) ) {
					group.UnionWith( visitedArea );
					visitedArea = group;
					grouped = true;
					break;
				}
			}
			if ( !grouped && visitedArea.Count > 0 ) {
				isolatedAreas.Add( visitedArea );
			}
		}
		// A result greater than 1 means the building is split.
		return isolatedAreas.Count;
	}

	/**
	 * BFS to detect isolated nodes
	 */
	protected HashSet<AIGraphNode> IsolatedAreaWithNode ( AIGraphNode currentNode, HashSet<AIGraphNode> visitedNodes, out List<AIGraphNode> nodesVisited ) {
		nodesVisited = new List<AIGraphNode>();
		if ( currentNode == null ) {
			return new HashSet<AIGraphNode>();
		}
		// Although named stack, this is a queue, so the search goes breadth first.
		Queue<AIGraphNode> stack = new Queue<AIGraphNode>();
		stack.Enqueue( currentNode );
		HashSet<AIGraphNode> area = new HashSet<AIGraphNode>();
		while ( stack.Count > 0 ) {
			currentNode = stack.Dequeue();
			if ( area.Contains( currentNode ) ) {
				continue;
			}
			// Also mark this node
			if ( visitedNodes.Contains( currentNode ) ) {
				// Already visited nodes are put in the area but not expanded. This overlap lets
				// the caller merge groups.
				area.Add( currentNode );
				nodesVisited.Add( currentNode );
				// Do not see extra neighbours
				continue;
			}
			// Mark node as visited
			area.Add( currentNode );
			// Now test all neighbours
			List<AIGraphConnection> neighbours = currentNode.connections;
			for ( int i = 0 ; i < neighbours.Count ; ++i ) {
				AIGraphNode node = neighbours[ i ].b;
				if ( area.Contains( node ) ) {
					continue;
				}
				// Only take those with valid connections
				if ( NodesAreConnected( currentNode, node ) ) {
					stack.Enqueue( node );
				}
			}
		}
		return area;
	}

	/* ================= GETTERS/SETTERS ================= */

	/**
	 * A border node is a node of "area" next to at least one node which is not in "area"
	 */
	protected List<AIGraphNode> BorderNodes ( HashSet<AIGraphNode> area ) {
		List<AIGraphNode> result = new List<AIGraphNode>();
		if ( area == null ) {
			return result;
		}
		AIGraphNode[] areaArray = new AIGraphNode[ area.Count ];
		area.CopyTo( areaArray );
		HashSet<AIGraphNode> added = new HashSet<AIGraphNode>();
		for ( int i = 0 ; i < areaArray.Length ; ++i ) {
			AIGraphNode node = areaArray[ i ];
			List<AIGraphNode> nextTo = NodesNextTo( node );
			for ( int j = 0 ; j < nextTo.Count ; ++j ) {
				AIGraphNode other = nextTo[ j ];
				if ( !area.Contains( other ) ) {
					// Each node is added at most once, at its first outside neighbour.
					if ( added.Contains( node ) ) {
						break;
					}
					added.Add( node );
					result.Add( node );
					break;
				}
			}
		}
		return result;
	}

	protected void CleanCurrentWalls () {
		// If too small map, ignore
		if ( cellsPerFloor <= 2 ) {
			return;
		}
		// Now check all floors
		for ( int i = 0 ; i < numberOfFloors ; ++i ) {
			Directions[] floorMap = map[ i ];
			ConfigureOutsideWall( floorMap, i, 0 );
			ConfigureOutsideWall( floorMap, i, cellsPerFloor - 1 );
		}
	}

	protected void ConfigureOutsideWall ( Directions[] floorMap, int floor, int index ) {
		if ( lockedNodes.Contains( helper.NodeAt( floor, index ) ) ) {
			return;
		}
		bool needsConnection = false;
		Directions d = floorMap[ index ];
		// If cell is isolated vertically
		if ( !IsConnectedVertically( d ) ) {
			// We must ensure a connection from the other cell
			if ( floor < numberOfFloors - 1 ) {
				// We are below the upper floor, so check if we are connected vertically
				Directions d2 = map[ floor + 1 ][ index ];
				// A link is needed only when neither this cell nor the one above has a vertical
				// link. On the roof, any side cell without vertical links qualifies.
				needsConnection = !IsConnectedVertically( d2 );
			} else {
				needsConnection = true;
			}
		}
		if ( needsConnection ) {
			helper.ConnectCellHorizontally( floor, index, Directions.Left | Directions.Right, lockedNodes, needsConnection );
		}
	}

	public bool IsCandidateForElevator ( AIGraphNode node, Directions cell, Directions cellBelow ) {
		if ( lockedNodes.Contains( node ) ) {
			return false;
		}
		// A cell is a candidate when it opens down and the cell below opens up. Locked cells never
		// qualify.
		return DirectionUtilities.Contains( cell, Directions.Down ) && DirectionUtilities.Contains( cellBelow, Directions.Up );
	}

	protected ElevatorPlacement[] GetElevatorsPlacement () {
		List<ElevatorPlacement> elevators = new List<ElevatorPlacement>();
		HashSet<AIGraphNode> ignoreNodes = new HashSet<AIGraphNode>();
		// The loop starts at floor 1 because it needs the cell below, and it stops early enough to
		// leave room for minimunFloorsForElevator floors.
		for ( int i = 1 ; i < numberOfFloors - minimunFloorsForElevator ; ++i ) {
			for ( int j = 0 ; j < cellsPerFloor ; ++j ) {
				AIGraphNode node = helper.NodeAt( i, j );
				Directions cell = map[ i ][ j ];
				Directions cellBelow = map[ i - 1 ][ j ];
				// Elevator connections can only be formed by cells with two connection points (down & up)
				if ( !IsCandidateForElevator( node, cell, cellBelow ) ) {
					ignoreNodes.Add( node );
					// Advance -----
					continue;
				} else if ( !ignoreNodes.Contains( node ) ) {
					// Cells already inside a found run are marked, so no second shaft starts in
					// the middle of one.
					ignoreNodes.Add( node );
					// Find all consecutive cells
					for ( int k = i + 1 ; k < numberOfFloors ; ++k ) {
						node = helper.NodeAt( k, j );
						cellBelow = cell;
						cell = map[ k ][ j ];
						// ... but not ignored
						if ( !IsCandidateForElevator( node, cell, cellBelow ) || k == numberOfFloors - 1 ||
							( k - i > maximunFloorsForElevator && maximunFloorsForElevator > 0 ) ) {
							// End reached
							if ( UnityEngine.Random.value > this.elevatorRatio ) {
								// last hole not used...
								// ... but advance too, not to perform another check
								break;
							}
							// For a run from i = 2 that ends at k = 5, length is 3. The shaft then
							// starts at floor 1 and connects 4 floors.
							int length = k - i;
							if ( length >= minimunFloorsForElevator ) {
								// Valid elevator size
								ElevatorPlacement elevator = new ElevatorPlacement();
								elevator.floor = i - 1;
								elevator.cell = j;
								elevator.connectedFloors = length + 1;
								elevators.Add( elevator );
							}
							// Do nothing after an actual ending
							break;
						} else {
							ignoreNodes.Add( node );
						}
					}
				}
				// Default advance
			}
		}
		return elevators.ToArray();
	}

	protected Vector3 NodeToCellPosition ( AIGraphNode node ) {
		// Rounding undoes float drift in the stored position.
		return new Vector3(
			Mathf.RoundToInt( node.position.x ), Mathf.RoundToInt( node.position.y ), 0 );
	}

	/**
	 * Returns the connections of a node
	 */
	protected Directions NodeToDirections ( AIGraphNode node ) {
		// Only change direction
		Vector3 pos = NodeToCellPosition( node );
		int cellPosX = ( int ) pos.x;
		int cellPosY = ( int ) pos.y;
		return map[ cellPosY ][ cellPosX ];
	}

	public bool NodesAreConnected ( AIGraphNode a, AIGraphNode b ) {
		if ( a == null || b == null ) {
			return false;
		}
		// The link is decided from grid cells, not from graph neighbour lists.
		return helper.AreConnected( NodeToCellPosition( a ), NodeToCellPosition( b ) );
	}

	public Directions ConnectionsAt ( int floor, int cell ) {
		// Coordinates outside the grid return None.
		if ( floor < 0 || floor >= numberOfFloors || cell < 0 || cell >= cellsPerFloor ) {
			return Directions.None;
		}
		return map[ floor ][ cell ];
	}

	protected void ConnectCell ( int aX, int aY, int bX, int bY ) {
		Directions d = DirectionUtilities.VectorToDirectionStrict( new Vector3( bX - aX, bY - aY, 0 ) );
		helper.ConnectCellHorizontally( aY, aX, d, lockedNodes, true );
		helper.ConnectCellVertically( aY, aX, d, lockedNodes, true );
		// Do not remove original connections
		d |= map[ aY ][ aX ];
		// The link is two-way, so the neighbour also points back. A later ConnectNode on that
		// neighbour rebuilds its list from its own cell.
		ConnectNode( helper.NodeAt( aY, aX ), d, aY, aX, true );
	}

	protected void ConnectCell ( Vector3 a, Vector3 b ) {
		Directions d = DirectionUtilities.VectorToDirectionStrict( b - a );
		int x = ( int ) a.x;
		int y = ( int ) a.y;
		helper.ConnectCellHorizontally( y, x, d, lockedNodes, true );
		helper.ConnectCellVertically( y, x, d, lockedNodes, true );
		// Do not remove original connections
		d |= map[ y ][ x ];
		ConnectNode( helper.NodeAt( y, x ), d, y, x, true );
	}

	public List<AIGraphNode> NodesNextTo ( AIGraphNode node ) {
		if ( node == null ) {
			return new List<AIGraphNode>();
		}
		Vector3 v = NodeToCellPosition( node );
		return helper.NodesNextTo( ( int ) v.x, ( int ) v.y, discardedNodes );
	}

	protected virtual bool ConnectCellRestricted ( Vector3 a, Vector3 b, Directions availableDirections ) {
		Directions d = DirectionUtilities.VectorToDirectionStrict( b - a );
		// The offset from a to b gives the direction. The link is made only if that direction is
		// allowed, and the return value says whether it was.
		if ( ( d & availableDirections ) != 0 ) {
			ConnectCell( a, b );
			return true;
		}
		return false;
	}

	/**
	 * If node is locked, return the opposite direction(s) as the node is only meant to be connected in one
	 * way
	 */
	protected Directions ConnectionDirectionsForNode ( AIGraphNode node ) {
		Directions allowedDirection = Directions.Left | Directions.Up | Directions.Right | Directions.Down;
		if ( node != null && lockedNodes.Contains( node ) ) {
			// A locked node accepts only the reverse of its own directions.
			allowedDirection = DirectionUtilities.Flip( NodeToDirections( node ) );
		}
		return allowedDirection;
	}

	protected void ConnectNode ( AIGraphNode node, Directions connections, int i, int j, bool twoWays = false ) {
		if ( node == null ) {
			return;
		}
		// Clear previous conections
		node.RemoveNeighbours();
		AIGraphNode neighbour;
		if ( DirectionUtilities.Contains( connections, Directions.Left ) ) {
			neighbour = helper.NodeAt( i, j - 1 );
			if ( neighbour != null ) {
				node.AddNeighbour( neighbour );
				if ( twoWays ) {
					neighbour.AddNeighbour( node );
				}
			}
		}
		if ( DirectionUtilities.Contains( connections, Directions.Right ) ) {
			neighbour = helper.NodeAt( i, j + 1 );
			if ( neighbour != null ) {
				node.AddNeighbour( neighbour );
				if ( twoWays ) {
					neighbour.AddNeighbour( node );
				}
			}
		}
		if ( DirectionUtilities.Contains( connections, Directions.Up ) ) {
			neighbour = helper.NodeAt( i + 1, j );
			if ( neighbour != null ) {
				node.AddNeighbour( neighbour );
				if ( twoWays ) {
					neighbour.AddNeighbour( node );
				}
			}
		}
		if ( DirectionUtilities.Contains( connections, Directions.Down ) ) {
			neighbour = helper.NodeAt( i - 1, j );
			if ( neighbour != null ) {
				node.AddNeighbour( neighbour );
				if ( twoWays ) {
					neighbour.AddNeighbour( node );
				}
			}
		}
	}

	public bool IsConnectedVertically ( Directions cell ) {
		return DirectionUtilities.Contains( cell, Directions.Down ) || DirectionUtilities.Contains( cell, Directions.Up );
	}

	/**
	 * Only the ones at leftmost and rightmost
	 */
	public bool IsOutsideWall ( AIGraphNode node ) {
		if ( node == null ) {
			return false;
		}
		Vector3 v = NodeToCellPosition( node );
		return v.x == 0 || v.x == cellsPerFloor - 1;
	}

	public bool IsLocked ( int floor, int cell ) {
		AIGraphNode node = helper.NodeAt( floor, cell );
		if ( node == null ) {
			return false;
		}
		return lockedNodes.Contains( node );
	}

	public void LockCell ( int floor, int cell, Directions directions ) {
		helper.AddReservedCell( floor, cell, directions, ref lockedNodes );
	}

	public override float GetProgress () {
		return progress;
	}

	public override int RoomsInMainPath () {
		// Every cell counts, including discarded ones.
		return cellsPerFloor * numberOfFloors;
	}

}
