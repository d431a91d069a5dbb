using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Generates the actual content of a City in the form of a Texture.
/// - Areas: an area refers to a concentric space inside the collection of seen rooms
/// - Gate: a point in an area wall that connects the roads of said area and the outer one, allowing passage
/// The behavior is the following:
/// -Abstract concentric areas are created inside a 4MxM texture at random
/// -2 borders for each area are computed, so they look more rough: an inner border where no point is going to be at garanteed, and an outer one where points are garanteed
/// -Areas are separated using walls that channel the player towards the gates
/// -Interactive points may appear in available locations across the map
/// -Each interactive point is then joined with the one closest to it in the same area, creating several end-to-end continuous roads.
/// -Red: DANGER. Black: nothing, can't access
/// - Yellow: EVENT. No Yellow: Green
/// </summary>
public class CityStructureCreator : ILevelBuilder {

    [HideInInspector]
    public List<NodeInfo>[] interactiveBuildings {
        get { return staticInteractiveBuildings; }
        protected set { staticInteractiveBuildings = value;}
    }
    [HideInInspector]
    public List<NodeInfo>[] roadNodes {
        get { return staticRoadNodes; }
        protected set { staticRoadNodes = value; }
    }

    [System.Serializable]
    public class NodeInfo {
        public int x, y;
        public int areaID;
		public TopDownCell.CellType type;
        public bool validForInteraction = false;
        public Mission.MissionType missionType;
    }

	[Serializable]
	public struct CellTypeToColor {
		public TopDownCell.CellType type;
		public Color color;
	}
	
    public NodeInfo[] map {
        get { return mMap; }
        protected set { mMap = value; }
    }

    [Header("General settings")]
    [Tooltip("Width, in tiles")]
    public int width;
    [Tooltip("Height, in tiles")]
    public int height;
    [Tooltip("This is called whenever the creation process ends")]
	[SerializeField]
	protected CityGameplayDecorator gameplayDecorator;

    /// <summary>
    /// These are static so the generated map, roads and textures outlive this component.
    /// CreateLayout only rebuilds them when the session changes.
    /// </summary>
    protected static NodeInfo[] mMap = new NodeInfo[0];
    protected static List<NodeInfo>[] staticRoadNodes = new List<NodeInfo>[0];
    protected static Texture2D cityTextureMap;
    protected static Texture2D cityAreasTextureMap;
    public CreatorEvent creationListeners;

	protected Vector2 centerCoordinates;
	public Vector2 startingCoordinates;
	
    // timer to check the elapsed time in the generation coroutines
    private float nextUpdateTime;

	[Header("Colors")]
    [SerializeField]
    protected Color outmostAreaColor = Color.black;
    [SerializeField]
    protected Color innermostAreaColor = Color.white;

	[SerializeField]
	protected CellTypeToColor[] colorsPerCellType = new CellTypeToColor[0];

    /// <summary>
    /// These stay fully transparent unless set from colorsPerCellType. Missions and parks are only
    /// drawn when their alpha is above zero.
    /// </summary>
    protected Color wallColor = new Color(0,0,0,0);
    protected Color roadColor = new Color(0,0,0,0);
    protected Color openAreaColor = new Color(0,0,0,0);
    protected Color missionColor = new Color(0,0, 0, 0);
	
    [Header("Control parameters")]
    /// <summary>
    /// 'Number of concentric areas
    /// </summary>
    [Tooltip("'Number of concentric areas")]
    public int numberOfAreas = 3;
    /// <summary>
    /// 'Pixels' of the radius of the innermost area
    /// </summary>
    [Tooltip("'Pixels' of the radius of the innermost area")]
    [SerializeField]
    protected float innerAreaRadius = 25f;
    /// <summary>
    /// Extra size of the radius for each area
    /// </summary>
    [Tooltip("Extra size of the radius for each area")]
    [SerializeField]
    protected float radiusFactor = 1.5f;
    /// <summary>
    /// Number of points used to jag de borders between areas
    /// </summary>
    [Tooltip("Number of points used to jag de borders between areas")]
    [SerializeField]
    protected int jaggingPoints = 25;
    /// <summary>
    /// Maximun jagging depth set inside the areas
    /// </summary>
    [Tooltip("Maximun jagging depth set inside the areas")]
    [SerializeField]
    protected int jaggingDepth = 4;
    /// <summary>
    /// Added roads at each area, to the former ones that join interactive points
    /// </summary>
    [Tooltip("Added roads at each area, to the former ones that join interactive points")]
    [SerializeField]
    protected int additionalRoadsPerArea = 10;
    /// <summary>
    /// Number of open areas (parks, ponds, swarms ...) at each area. Increases from inner to outmost area
    /// </summary>
    [Tooltip("Number of open areas (parks, ponds, swarms ...) at each area. Increases from inner to outmost area")]
    [SerializeField]
    protected int openAreasPerArea = 3;
    /// <summary>
    /// Number of subdivisions of the areas, to make areas made of squares instead of so circular. 1 equals 'pixel'
    /// </summary>
    [Tooltip("Number of subdivisions of the areas, to make areas made of squares instead of so circular. 1 equals 'pixel'")]
    [SerializeField]
    protected int areaSubdivisionLevel = 12;
    /// <summary>
    /// Number of candidate 'interactive' points that may appear at each area
    /// </summary>
    [Tooltip("Number of candidate 'interactive' points that may appear at each area")]
    [SerializeField]
    protected int interactivePointsAtOuterArea = 20;
    [SerializeField]
    protected int interactivePointsAtInnerArea = 10;
    /// <summary>
    /// Maximum allowed road length. If surpassed, the road ends
    /// </summary>
    [Tooltip("Maximum allowed road length. If surpassed, the road ends")]
    [SerializeField]
    protected int maxRoadLength = 25;
    /// <summary>
    /// Desired number of gates at each wall
    /// </summary>
    [Tooltip("Desired number of gates at each wall")]
    [SerializeField]
    protected int gatesPerWall = 2;
    /// <summary>
    /// Inset for the missions
    /// </summary>
    [Tooltip("Inset for the missions")]
    [SerializeField]
    protected int inset = 5;

    /// <summary>
    /// Normalized progress of total level. Goes 0 to 1f
    /// </summary>
    public float progress { get; protected set; }
    protected float currentMinimunDistanceToStartingPoint = float.MaxValue;
    public NodeInfo startingNode { get; protected set; }

    /// <summary>
    /// About 33 ms of work per slice, roughly one frame at 30 fps.
    /// </summary>
    private float updateInterval = 1000.0f / 30f;
    private static readonly System.Diagnostics.Stopwatch sliceClock = System.Diagnostics.Stopwatch.StartNew();

    /// <summary>
    /// Backing store for interactiveBuildings. Unlike the map data above, this field is per
    /// instance.
    /// </summary>
    protected List<NodeInfo>[] staticInteractiveBuildings = new List<NodeInfo>[3];
    protected static int sessionID = -1;
    protected List<NodeInfo>[] nodesPerArea = new List<NodeInfo>[0];

    public override void CreateLayout() {
        // When the stored session is old, the static map is rebuilt. Otherwise the map, roads and
        // textures from the previous build are reused, and the decorator is told so by passing
        // false.
        bool isNewSession = GameSessionManager.instance.IsSessionOld(sessionID);
		if(isNewSession) {
			sessionID = GameSessionManager.instance.sessionID;
			StartCoroutine(RandomizeLevel());
		} else {
			progress = 1;
			if(gameplayDecorator != null) {
				gameplayDecorator.DecorateLevel(this, false);
			}
            if (creationListeners != null) {
                creationListeners.Invoke(this);
            }
        }
    }

    private IEnumerator RandomizeLevel () {
        progress = 0;
        InitializeColorsForCellTypes();
		
		// One node per tile, in row-major order. Entries start as null and are filled while the
		// areas are created.
		map = new NodeInfo[height*width];
		
		// set up timer interval
        nextUpdateTime = sliceClock.ElapsedMilliseconds + updateInterval;
        // Wall roads are recorded here while walls are placed. CreateInteractiveBuildings replaces
        // these lists, so those cells keep type Road but are no longer listed.
        roadNodes = new List<NodeInfo>[numberOfAreas];
        for (int i=0;i<roadNodes.Length;i++){
            roadNodes[i]=new List<NodeInfo>(200);
        }

        // Both textures are static and reused across builds; Resize only changes their size. The
        // city texture uses point filtering so each tile stays a sharp pixel. The areas texture is
        // bilinear so ring boundaries blend.
        if (cityTextureMap == null) {
            cityTextureMap = new Texture2D(width, height, TextureFormat.ARGB32, false, true);
            cityTextureMap.anisoLevel = 0;
            cityTextureMap.filterMode = FilterMode.Point;
        }else{
            cityTextureMap.Resize(width,height);
        }
        cityTextureMap.Apply();

        if (cityAreasTextureMap == null) {
            cityAreasTextureMap = new Texture2D(width, height,TextureFormat.ARGB32, false,true);
            cityAreasTextureMap.anisoLevel = 0;
            cityAreasTextureMap.filterMode = FilterMode.Bilinear;
        }else{
            cityAreasTextureMap.Resize(width,height);
        }
        cityAreasTextureMap.Apply();

        nodesPerArea = new List<NodeInfo>[numberOfAreas];
        for (int i=0;i<numberOfAreas;i++){
           // The capacity is an even share of the tiles per area. It is only a size hint.
           nodesPerArea[i]=new List<NodeInfo>(map.Length / numberOfAreas);
        }

        // The step order matters. Areas must exist before borders are jagged and walled. Walls and
        // their roads must exist before mission points, so wall surroundings are already invalid
        // for interaction. Missions must exist before the roads that join them. Extra roads and
        // parks come last because they only convert cells still typed Building.
        CreateStartingPoints();
        progress = 0.1f;
        yield return StartCoroutine(CreateAreas());
        progress = 0.2f;
        yield return StartCoroutine(JagBorders());
        progress = 0.3f;
        yield return StartCoroutine(PlaceBorders());
        progress = 0.4f;
        yield return StartCoroutine(CreateInteractiveBuildings());
        progress = 0.5f;
        yield return StartCoroutine(CreateRoads());
        progress = 0.6f;
        yield return StartCoroutine(CreateExtraRoads());
        progress = 0.7f;
        yield return StartCoroutine(CreateOpenAreas());
        progress = 0.8f;

        cityTextureMap.Apply();
        cityAreasTextureMap.Apply();
        progress = 1;

		if(gameplayDecorator != null) {
			gameplayDecorator.DecorateLevel(this, true);
		}
        if (creationListeners != null) {
            creationListeners.Invoke(this);
        }
        yield break;
    }

	/// <summary>
	/// Places the city centre in one of four corners, each with probability 0.25. Each coordinate
	/// falls in 0.1..0.175 or 0.825..0.9 of the map size.
	/// </summary>
	private void CreateStartingPoints () {
		float rangeMin = 0.075f;
		float minimumCoordinateX = 0.825f;
		float minimumCoordinateY = 0.825f;
		float quarterSelection = UnityEngine.Random.value;
		if (quarterSelection < 0.25f) {
			minimumCoordinateX = 0.1f;
			minimumCoordinateY = 0.1f;
		} else if (quarterSelection < 0.5f) {
			minimumCoordinateX = 0.825f;
			minimumCoordinateY = 0.1f;
		} else if (quarterSelection < 0.75f) {
			minimumCoordinateX = 0.1f;
			minimumCoordinateY = 0.825f;
		}

		// Determine the position of the center of the city
		float centerX = UnityEngine.Random.Range(minimumCoordinateX, minimumCoordinateX + rangeMin), centerY = UnityEngine.Random.Range(minimumCoordinateY, minimumCoordinateY + rangeMin);
		
		centerCoordinates.x = centerX * width;
		centerCoordinates.y = centerY * height;

		//Starting position
		startingCoordinates.x = (1 - centerX) * width;
		startingCoordinates.y = (1 - centerY) * height;
	}

    private IEnumerator CreateAreas () {

        // Largest distance from the centre to any of the four map corners, used to normalise every
        // tile distance.
        float maxDistance = centerCoordinates.magnitude;
        maxDistance = Mathf.Max((new Vector2(width,0) - centerCoordinates).magnitude ,maxDistance);
        maxDistance = Mathf.Max((new Vector2(width,height) - centerCoordinates).magnitude ,maxDistance);
        maxDistance = Mathf.Max((new Vector2(0,height) - centerCoordinates).magnitude ,maxDistance);

        // numberOfAreas - 1 boundaries separate numberOfAreas rings, so numberOfAreas must be at
        // least 1.
        float[] ranges = new float[numberOfAreas - 1];
        for(int i = 0; i < numberOfAreas - 1; i++) {
            // Boundaries grow geometrically. With innerAreaRadius 25 and radiusFactor 1.5, they
            // are 37.5, 56.25, 84.375, ….
            ranges[i] = innerAreaRadius * Mathf.Pow(radiusFactor, i+ 1);
        }

        //Generate the panel
        areaSubdivisionLevel = Mathf.Clamp(areaSubdivisionLevel, 2, areaSubdivisionLevel + 1);
        if (areaSubdivisionLevel % 2 != 0) {
            areaSubdivisionLevel++;
        }
        int offsetX = Mathf.FloorToInt(areaSubdivisionLevel);
        if (offsetX % 2 != 0) {
            offsetX++;
        }
        int offsetY = Mathf.FloorToInt(areaSubdivisionLevel);
        if (offsetY % 2 != 0) {
            offsetY++;
        }

        NodeInfo node = new NodeInfo();
        // Block centres are spaced 2 * offset apart, and each centre fills a (2 * offset + 1)
        // square around it. Neighbouring blocks overlap by one row or column, and every tile in a
        // block takes the area of its centre, so rings come out made of squares. With offset 12,
        // the centres sit at 12, 36, 60, … and fill 0..24, 24..48, and so on.
        for (int y = offsetY; y < height + offsetY; y+= offsetY* 2) {
            for (int x = offsetX; x < width + offsetX; x+=offsetX * 2) {
                // The centre is clamped onto the map, so the last block in a row or column may be
                // centred on width or height. Its tiles are clamped again when indexed.
                x = Mathf.Clamp(x, 0, width);
                y = Mathf.Clamp(y, 0, height);
                node.x = x;
                node.y = y;
                Color areaColor = SetAreaForNode(ref node, maxDistance, ranges);
                int areaID = node.areaID;
                cityTextureMap.SetPixel(x, y, areaColor);
                cityAreasTextureMap.SetPixel(x, y, ColorForAreaBW(areaID));
                for (int sY = -offsetY; sY < offsetY + 1; sY++) {
                    for (int sX = -offsetX; sX < offsetX + 1; sX++) {
                        //Check frame rate
                        if (sliceClock.ElapsedMilliseconds > nextUpdateTime) {
                            nextUpdateTime = sliceClock.ElapsedMilliseconds + updateInterval;
                            yield return null;
                        }
                        int index = CoordinatesToIndex(x + sX, y + sY);
                        node = map[index];
                        // Tiles are created here on first touch and start as valid for
                        // interaction. Overlapping blocks reuse the node already stored.
                        if (node == null) {
                            node = new NodeInfo();
                            node.validForInteraction = true;
                        }

                        node.type = TopDownCell.CellType.Building;
                        node.areaID = areaID;
                        node.x = Mathf.Clamp(x + sX, 0, width - 1);
                        node.y = Mathf.Clamp(y + sY, 0, height - 1);
                        cityTextureMap.SetPixel(node.x, node.y, ColorForArea(areaID));
                        cityAreasTextureMap.SetPixel(node.x, node.y, ColorForAreaBW(areaID));
                        map[index] = node;
                    }
                }
            }
        }
    }

    private Color SetAreaForNode(ref NodeInfo node, float maxDistance, float[] ranges) {
        //Get the magnitude of the vector between the current position (node) and the centre  
        float magnitude = (new Vector2(node.x,node.y) - centerCoordinates).magnitude;

        //Determine the depth of the corresponding ditch for each magnitude
        float depth = 0;
        // Normalises the distance by the farthest corner. Lerp clamps its factor, so depth always
        // stays within 0..1.
        depth = Mathf.Lerp(0, 1, magnitude / maxDistance);

        //Set the area to the corresponding ring
        int currentArea = 0;
        // The first boundary that depth falls under gives the ring. A depth past every boundary
        // lands in the last ring, index ranges.Length, which equals numberOfAreas - 1.
        for(; currentArea < ranges.Length; currentArea++) {
            if(depth < ranges[currentArea]) {
               break;
            }
        }
        node.areaID = currentArea;
        nodesPerArea[currentArea].Add(node);

        return ColorForArea(currentArea);
    }
    private Color ColorForArea(int area) {
        if(numberOfAreas > 1)
            return Color.Lerp(innermostAreaColor, outmostAreaColor, (float)area / (float)(numberOfAreas - 1));
            else
            return innermostAreaColor;
    }
    private Color ColorForAreaBW(int area) {
        if(numberOfAreas > 1)
            return Color.Lerp(Color.white,Color.black,(float)area/(float) (numberOfAreas -1));
        else
            return Color.white;

    }
    /// <summary>
    /// Makes the borders look unstraight, roughten the borders
    /// </summary>
    private IEnumerator JagBorders() {
        bool[] jaggedIndices = new bool[width * height];
        for (int i = 0; i < jaggingPoints; i++) {
            //Check frame rate
            if (sliceClock.ElapsedMilliseconds > nextUpdateTime) {
                nextUpdateTime = sliceClock.ElapsedMilliseconds + updateInterval;
                yield return null;
            }

            int initialAreaID = 0; /// Area where building becomes smth else
            //Generate random coordinates for 'Octopuses': jagged areas
            int x = UnityEngine.Random.Range(0, width);
            int y = UnityEngine.Random.Range(0, height);

            //Depending on the position of the centre, we expand shapes in different direction 
            int xIncrement = x < centerCoordinates.x ? 1 : -1;
            int limit = xIncrement > 0 ? width : 0;

            NodeInfo current = map[CoordinatesToIndex(new Vector2(x, y))];

            Vector2 coordinates = CoordinatesAtIndex(i);
            bool firstRound = true;
            int initialX = x;
            //We check horizontally from coordinates to borders
            if(current.type == TopDownCell.CellType.BlackGateWall) {
                x = limit;
            }
            for (; x != limit; x += xIncrement) {
                //Check frame rate
                if (sliceClock.ElapsedMilliseconds > nextUpdateTime) {
                    nextUpdateTime = sliceClock.ElapsedMilliseconds + updateInterval;
                    yield return null;
                }

                initialAreaID = current.areaID;
                //If we're NOT at the border of another area, continue
                coordinates = new Vector2(x + xIncrement, y);
                int index = CoordinatesToIndex(coordinates);
                NodeInfo next = map[index];
                // The scan stops at the first tile whose area differs from the current one. That
                // tile becomes the border being jagged.
                if (next.areaID != current.areaID) {
                    //We check whether this position is free so there are not two or more intersections between 'octipuses'
                    if (jaggedIndices[index]) {
                        //If so, the already jaged area is not taken into account
                        if (firstRound) {
                            firstRound = false;
                            //Flip for the second round
                            limit = width - limit;
                            xIncrement = -xIncrement;
                            x = initialX;
                            continue;
                        } else {
                            x = limit;
                            break;
                        }
                    }
                    //No problem
                    current = next;
                    break;
                }
                //If we're surpasing the final x position, to round up the edges better
                if (x == limit + xIncrement) {
                    if (firstRound) {
                        firstRound = false;
                        limit = width - limit;
                        xIncrement = -xIncrement;
                        x = initialX;
                    } else {
                        x = limit;
                        break;
                    }
                }
            }

            //We skip the border if it's marked as already jagged
            if (jaggedIndices[CoordinatesToIndex(x, y)]) {
                continue;
            }
            
            //Then, we check if the current argument is not at the border of the city
            if (x == limit) {
                continue;
            }
			
            //We don't draw outside of buildings
            if(current.type != TopDownCell.CellType.Building) {
                continue;
            }

            //First node we jag into
            xIncrement = x < centerCoordinates.x ? 1 : -1;
            // Vertical growth points away from the centre along y.
            int yIncrement = y < centerCoordinates.y ? -1 : 1;
            initialAreaID = map[CoordinatesToIndex(coordinates)].areaID;
            coordinates.x += xIncrement;
            int iX = (int) coordinates.x;
            int iY = (int)coordinates.y;

            // If the tile beyond, vertically, already belongs to the same area, there is no border
            // to push and the point is dropped.
            if(map[CoordinatesToIndex(iX, iY + yIncrement)].areaID == initialAreaID) {
                continue;
            }

            Vector2 crossCoordinates = coordinates;
            crossCoordinates.y += yIncrement;

            //And finally, make random octopi depending on the depth
            int currentJaggingDepth = UnityEngine.Random.Range(2,jaggingDepth);
            for (int j = 0; j < currentJaggingDepth; j++) {
                //We make the texture represent the area as it should even if the node was at another area already
                int index = CoordinatesToIndex(coordinates);
                current = map[index];
                if (current.areaID != initialAreaID) {
                    map[index].areaID = initialAreaID;
                    cityTextureMap.SetPixel((int)coordinates.x, (int)coordinates.y, ColorForArea(initialAreaID));
                    cityAreasTextureMap.SetPixel((int)coordinates.x, (int)coordinates.y, ColorForAreaBW(initialAreaID));
                } else {
                    continue;
                }

                crossCoordinates = coordinates;
                crossCoordinates.y += yIncrement;

                //We scan vertically until we jag, or reach our limit
                NodeInfo crossNeighbour = map[CoordinatesToIndex(crossCoordinates)];
                // Fills a column into initialAreaID until it reaches that area again. Each filled
                // tile is marked in jaggedIndices so later jags stop at it.
                while (crossNeighbour.areaID != initialAreaID) {
                    index = CoordinatesToIndex(crossCoordinates);
                    if (jaggedIndices[index]) {
                        break;
                    }

                    jaggedIndices[index] = true;
                    map[index].areaID = initialAreaID;
                    cityTextureMap.SetPixel((int)crossCoordinates.x, (int)crossCoordinates.y, ColorForArea(initialAreaID));
                    cityAreasTextureMap.SetPixel((int)crossCoordinates.x, (int)crossCoordinates.y, ColorForAreaBW(initialAreaID));
                    crossCoordinates.y += yIncrement;
                    crossNeighbour = map[CoordinatesToIndex(crossCoordinates)];
                }

                //Then we draw at the node the 'intersection' color
                cityTextureMap.SetPixel(iX, iY, ColorForArea(initialAreaID));

                //Then we advance across the x position
                coordinates.x += xIncrement;
                //Check frame rate
                if (sliceClock.ElapsedMilliseconds > nextUpdateTime) {
                    nextUpdateTime = sliceClock.ElapsedMilliseconds + updateInterval;
                    yield return null;
                }
            }
        }
    }
    /// <summary>
    /// Will draw the walls. On the borders of each area, we set walls, blocking the way.
    /// </summary>
    private IEnumerator PlaceBorders () {
        List<NodeInfo>[] wallsPerArea = new List<NodeInfo>[numberOfAreas];
        for (int i = 0; i < wallsPerArea.Length; i++) {
            wallsPerArea[i] = new List<NodeInfo>(50);
        }
        for (int i = 0; i < map.Length; i++) {
            //Check frame rate
            if (sliceClock.ElapsedMilliseconds > nextUpdateTime) {
                nextUpdateTime = sliceClock.ElapsedMilliseconds + updateInterval;
                yield return null;
            }
            NodeInfo current = map[i];
            // Only Building and Road tiles can become walls, so tiles that are already walls are
            // not visited again.
            if (current.type != TopDownCell.CellType.Building && current.type != TopDownCell.CellType.Road) {
                continue;
            }
            //If the node has different IDs at their sides, the wall is conspicuous
            NodeInfo neighbour = map[CoordinatesToIndex(current.x+1, current.y)];
            // A tile becomes a wall when its right, upper or upper-right neighbour is in another
            // area. The wall takes the larger area ID, the outer ring, and continue keeps one wall
            // entry per tile.
            if (neighbour.areaID != current.areaID) {
                int greatestAreaID = Mathf.Max(neighbour.areaID, current.areaID);
                PlaceWall(current.x, current.y, greatestAreaID);
                wallsPerArea[greatestAreaID].Add(current);
                continue;
            }
            neighbour = map[CoordinatesToIndex(current.x,current.y+1)];
            if (neighbour.areaID != current.areaID ) {
                //We check the most outter potential 'match' of ID as the effective area.
                int greatestAreaID = Mathf.Max(neighbour.areaID, current.areaID);
                PlaceWall(current.x, current.y, greatestAreaID);
                wallsPerArea[greatestAreaID].Add(current);
                continue;
            }
            neighbour = map[CoordinatesToIndex(current.x + 1, current.y + 1)];
            if (neighbour.areaID != current.areaID) {
                //We check the most outter potential 'match' of ID as the effective area.
                int greatestAreaID = Mathf.Max(neighbour.areaID, current.areaID);
                PlaceWall(current.x, current.y, greatestAreaID);
                wallsPerArea[greatestAreaID].Add(current);
                continue; 
            }
        }
        //We cycle through the possible gates for an area
        for (int wall = 0; wall < wallsPerArea.Length; wall++) {
            List<NodeInfo> currentWall = wallsPerArea[wall];
            //If the wall is empty, it means there is no area there, and is skipped (only the first one should be empty at maximum)
            if (currentWall.Count == 0) {
                continue;
            }
            //Create the correct number of gates per wall
            for (int gate = 0; gate < gatesPerWall; gate++) {
                // With no tile left that can be a gate, the draw below would never end.
                if (!currentWall.Exists(n => n.x > 0 && n.x < width - 1 && n.y > 0 && n.y < height - 1
                    && ((NodeAt(n.x - 1, n.y).type == TopDownCell.CellType.Road && NodeAt(n.x + 1, n.y).type == TopDownCell.CellType.Road)
                    || (NodeAt(n.x, n.y - 1).type == TopDownCell.CellType.Road && NodeAt(n.x, n.y + 1).type == TopDownCell.CellType.Road)))) {
                    break;
                }
                int randomIndex = UnityEngine.Random.Range(0, currentWall.Count);
                NodeInfo selectedNode = currentWall[randomIndex];

                while (true) {
                    bool isWrongNode = true;
                    // Tiles on the map edge are always rejected and a new one is drawn.
                    if (selectedNode.x == 0 || selectedNode.x == width - 1 || selectedNode.y == 0 || selectedNode.y == height - 1) {
                        isWrongNode = false;
                    }
                    //Continue if current node is valid
                    if (isWrongNode) {
                        //Otherwise, skip to the next node if the node doesn't connect the 'corridor'
                        isWrongNode = false;
                        // A tile is accepted as a gate only if road lies on both opposite sides of
                        // it, horizontally or vertically. The loop keeps drawing at random until
                        // such a tile is found.
                        if (NodeAt(selectedNode.x - 1, selectedNode.y).type == TopDownCell.CellType.Road && NodeAt(selectedNode.x + 1, selectedNode.y).type == TopDownCell.CellType.Road) {
                            isWrongNode = true;
                        } else if (NodeAt(selectedNode.x, selectedNode.y - 1).type == TopDownCell.CellType.Road && NodeAt(selectedNode.x, selectedNode.y + 1).type == TopDownCell.CellType.Road) {
                            isWrongNode = true;
                        }
                    }
                    if (!isWrongNode) {
                        randomIndex = UnityEngine.Random.Range(0, currentWall.Count);
                        selectedNode = currentWall[randomIndex];
                    } else {
                        //We don't want to use twice the same gate
                        currentWall.RemoveAt(randomIndex);
                        break;
                    }
                }

                selectedNode.missionType = Mission.MissionType.BlackGateBuilding;
                selectedNode.type = TopDownCell.CellType.BlackGateRoad;
                cityTextureMap.SetPixel(selectedNode.x, selectedNode.y, roadColor);
            }
        }
    }
    private void PlaceWall(int x, int y, int areaID) {
        NodeInfo node = map[CoordinatesToIndex(x, y)];
        node.type = TopDownCell.CellType.BlackGateWall;
        node.validForInteraction = false;
        node.areaID = areaID;
        // Turns the Building neighbours of each wall tile into roads. This gives walls the road on
        // both sides that gate selection looks for.
        MarkSurroundingAsInvalidForInteraction(x, y, true);
        cityTextureMap.SetPixel(x, y, wallColor);
    }
    /// <summary>
    /// Creates the candidates for 'buildings' or 'events' (red dots, for now). This will become a list of interactive points
    /// with a position and an ID, and be flagged if they're done
    /// </summary>
    private IEnumerator CreateInteractiveBuildings() {
        interactiveBuildings = new List<NodeInfo>[numberOfAreas];
        roadNodes = new List<NodeInfo>[numberOfAreas];
        for (int a = 0; a < numberOfAreas; a++) {
            // Interpolates the count from the inner setting to the outer one, with factor a /
            // numberOfAreas. With 10 inner, 20 outer and 3 areas, the counts are 10, 13 and 17.
            int maxNumberNodesForCurrentArea = Mathf.RoundToInt(Mathf.Lerp(interactivePointsAtInnerArea, interactivePointsAtOuterArea, (float)a / (float)numberOfAreas));
            interactiveBuildings[a] = new List<NodeInfo>(maxNumberNodesForCurrentArea);
            roadNodes[a] = new List<NodeInfo>(maxNumberNodesForCurrentArea);
        }

        for (int a = 0; a < numberOfAreas; a++) {
            int interactivePointsAtArea = Mathf.RoundToInt(Mathf.Lerp(interactivePointsAtInnerArea, interactivePointsAtOuterArea, (float)a / (float)numberOfAreas));
            //Number of 'mission' points per area
            for (int i = 0; i < interactivePointsAtArea; i++ ) {
                // The position is drawn over the whole inset map, not within area a. The point is
                // filed under its own areaID, and the loop repeats via i-- until enough placements
                // succeed.
                Vector2 coordinates = CoordinatesWithInset();
                int index = CoordinatesToIndex(coordinates);
                NodeInfo node = map[index];
                if(node.type == TopDownCell.CellType.Building && node.validForInteraction) {
                    node.type = TopDownCell.CellType.Mission;
                    // Every listed mission type is set as allowed for this point.
                    node.missionType = Mission.MissionType.DefendSupplies | Mission.MissionType.DestroyIRS| Mission.MissionType.Sewers
                        | Mission.MissionType.EnemyHive | Mission.MissionType.BlackGateBuilding | Mission.MissionType.ElectricField
                        | Mission.MissionType.Outskirts | Mission.MissionType.Hospital | Mission.MissionType.Bank | Mission.MissionType.Slaughterhouse
                        | Mission.MissionType.ClearNeighbourhood | Mission.MissionType.FinalBoss | Mission.MissionType.Map;
                    if(missionColor.a > 0)
                        cityTextureMap.SetPixel((int)coordinates.x, (int)coordinates.y, missionColor);
                    // Neighbours are marked invalid, so two mission points are never adjacent.
                    MarkSurroundingAsInvalidForInteraction((int)coordinates.x, (int)coordinates.y, false);
                    interactiveBuildings[node.areaID].Add(node);
                } else {
                    //If not valid, we apply another iteration until reaching the total number of interactive points
                    i--;
                }
                //Check frame rate
                if (sliceClock.ElapsedMilliseconds > nextUpdateTime) {
                    nextUpdateTime = sliceClock.ElapsedMilliseconds + updateInterval;
                    yield return null;
                }
            }
        }
    }
    /// <summary>
    /// Create the roads that connect interactive buildings ('orange points'), roads are created at the middle of them.
    /// </summary>
    private IEnumerator CreateRoads() {
        List<Pair<NodeInfo, NodeInfo>>[] nodesToJoin = new List<Pair<NodeInfo, NodeInfo>>[numberOfAreas];
        for (int i = 0; i < numberOfAreas; i++) {
            //This will generate a list of nodes to join, that
            yield return GenerateListOfPointsToJoin(i, interactiveBuildings[i], (List<Pair<NodeInfo,NodeInfo>> newNodes) => { nodesToJoin[i] = newNodes; });
            
        }

        for(int i = 0; i < numberOfAreas; i++) {
            List<Pair<NodeInfo, NodeInfo>> nodesToJoinAtArea = nodesToJoin[i];
            for(int j = 0; j < nodesToJoinAtArea.Count; j++) {
                NodeInfo firstNode = nodesToJoinAtArea[j].First;
                NodeInfo secondNode = nodesToJoinAtArea[j].Second;

                // The road runs from the tile below one mission point to the tile below the other,
                // so the mission cells themselves stay unchanged.
                int x = firstNode.x, y = firstNode.y - 1;
                int currentAreaID = firstNode.areaID;
                int targetX = secondNode.x, targetY = secondNode.y - 1;
                int xIncrement = targetX > x ? 1 : -1, yIncrement = targetY > y ? 1 : -1;
                bool horizontal = true;
                int roadsInSameDirection = 0;
                //Select the initial direction
                if (UnityEngine.Random.value > 0.5f) {
                    horizontal = (x == targetX) ? false : true;
                } else {
                    horizontal = (y == targetY) ? true : false;
                }
                NodeInfo nextNode = NodeAt(x, y);
							
                //If the next node is valid, create the road at the node
                if(nextNode.type != TopDownCell.CellType.BlackGateWall) {
                    CreateRoadAtNode(nextNode, x, y);
                }
                int loops = 0;
                //First node:
                while (x != targetX || y != targetY) {
                    bool hadDirection = horizontal;
                    loops++;
                    // Each joining walk is capped at 250 steps.
                    if (loops > 250) {
                        Debug.Log("Break at area " + i + " building " + j + ": init coord (" + firstNode.x + ", " + firstNode.y + ") target = (" + targetX + ", " + targetY + ") increment = (" + xIncrement + ", " + yIncrement + ") coordinates = (" + x + ", " + y + ") horizontal = " + horizontal);
                        break;
                    }
                    xIncrement = targetX > x ? 1 : -1;
                    yIncrement = targetY > y ? 1 : -1;

                    if (UnityEngine.Random.value < (float)roadsInSameDirection / maxRoadLength) {
                        horizontal = !horizontal;
                    }
                    //If both x and y are different from target, choose as new direction a random one
                    if (horizontal) {
                        // Moves along the chosen axis unless that coordinate already matches the
                        // target, in which case it switches to the other axis.
                        horizontal = (x == targetX) ? false : true;
                    } else {
                        horizontal = (y == targetY) ? true : false;
                    }
                    x += horizontal ? xIncrement : 0;
                    y += horizontal ? 0 : yIncrement;
                    nextNode = NodeAt(x, y);
                    // Steps that leave the area or land on an existing road move on without laying
                    // new road.
                    if(nextNode.areaID != currentAreaID || nextNode.type == TopDownCell.CellType.Road) {
                        continue;
                    }

                    // When the walk hits a mission cell, it steps back sideways and lays up to two
                    // road tiles around the cell.
                    if(nextNode.type == TopDownCell.CellType.Mission) {
                        // go back and find an alternative road
                        x += horizontal ? -xIncrement : xIncrement;
                        y += horizontal ? yIncrement : -yIncrement;
                        nextNode = NodeAt(x,y);
                        if(nextNode.areaID == currentAreaID && nextNode.type == TopDownCell.CellType.Building) {
                            CreateRoadAtNode(nextNode, x, y);
                        }
                        x += horizontal ? xIncrement : 0;
                        y += horizontal ? 0 : yIncrement;                        
                        nextNode = NodeAt(x,y);
                        if(nextNode.areaID == currentAreaID && nextNode.type == TopDownCell.CellType.Building) {
                            CreateRoadAtNode(nextNode, x, y);
                        }
                    }

                    if (nextNode.type == TopDownCell.CellType.Building) {
                        CreateRoadAtNode(nextNode, x, y);
                    } else if(nextNode.type != TopDownCell.CellType.BlackGateWall && nextNode.type != TopDownCell.CellType.BlackGateRoad) {
                        // turn away from obstacles
                        x -= horizontal ? xIncrement : 0;
                        y -= horizontal ? 0 : yIncrement;

                        // if we are a space away from destination, stop here
                        if(x == targetX && y == targetY) {
                            break;
                        }
                        roadsInSameDirection--;
                    }
                    
                    if (hadDirection == horizontal) {
                        roadsInSameDirection++;
                    } else {
                        roadsInSameDirection = 0;
                    }
                }
                //Check frame rate
                if (sliceClock.ElapsedMilliseconds > nextUpdateTime) {
                    nextUpdateTime = sliceClock.ElapsedMilliseconds + updateInterval;
                    yield return null;
                }
            }
        }
    }
    
    /// <summary>
    /// Converts the tile to road and records it for its area. In the outermost area, it also keeps
    /// the road tile nearest to startingCoordinates as startingNode, comparing squared distances.
    /// </summary>
    protected void CreateRoadAtNode(NodeInfo node, int x, int y) {
        node.type = TopDownCell.CellType.Road;
        roadNodes[node.areaID].Add(node);
        cityTextureMap.SetPixel(x, y, roadColor);
        //Check if the road is the closest to the starting point
        if (node.areaID == numberOfAreas - 1) {
            if (startingNode == null) {
                startingNode = node;
            } else {
                float currentMagnitude = (startingCoordinates - new Vector2(x, y)).sqrMagnitude;
                if (currentMagnitude < currentMinimunDistanceToStartingPoint) {
                    startingNode = node;
                    currentMinimunDistanceToStartingPoint = currentMagnitude;
                }
            }
        }     
    }

    private IEnumerator GenerateListOfPointsToJoin(int areaId, List<NodeInfo> nodesAtArea, Action<List<Pair<NodeInfo, NodeInfo>>> callOnEnd) {
        List<Pair<NodeInfo, NodeInfo>> result = new List<Pair<NodeInfo,NodeInfo>>();
        //We create a list of 'pairs' which nodes must be joined through roads
        for (int i = 0; i < nodesAtArea.Count; i++) {
            int minDistance = int.MaxValue;
            NodeInfo closestNode = null;
            NodeInfo currentNode = nodesAtArea[i];
            int x = currentNode.x;
            int y = currentNode.y;
            // Each point is compared only with later points, so point i is paired with its nearest
            // j > i and the last point gets no pair. Three points give at most two pairs.
            for (int j = i + 1; j < nodesAtArea.Count; j++) {
                NodeInfo otherNode = nodesAtArea[j];
                // Manhattan distance, matching roads that move along one axis at a time.
                int distance = Mathf.Abs(x - otherNode.x) + Mathf.Abs(y - otherNode.y);
                if (distance < minDistance) {
                    minDistance = distance;
                    closestNode = otherNode;
                }
            }
            if (closestNode != null) {
                result.Add(new Pair<NodeInfo, NodeInfo>(currentNode, closestNode));
            }
            //Check frame rate
            if (sliceClock.ElapsedMilliseconds > nextUpdateTime) {
                nextUpdateTime = sliceClock.ElapsedMilliseconds + updateInterval;
                yield return null;
            }
        }
        
        if(callOnEnd != null) {
            callOnEnd(result);
        }
        yield break;
    }
    /// <summary>
    /// Creates extra roads to increase the 'mobility' of the player through his path. It will be done in a grid-like fashion,
    /// trying to implement roads at each 'unit of space'
    /// </summary>
    private IEnumerator CreateExtraRoads() {
        if(additionalRoadsPerArea <= 0 ) {
            yield break;
        }
        // The grid step is width / additionalRoadsPerArea, used on both axes. A width of 200 with
        // 10 roads gives a step of 20. Each area runs additionalRoadsPerArea squared walks.
        int gridSizeX = width / additionalRoadsPerArea;
        int gridSizeY = gridSizeX;
        int currentX = UnityEngine.Random.Range(0, gridSizeX);
        int currentY = UnityEngine.Random.Range(0, gridSizeY);
        bool horizontal = (UnityEngine.Random.value < 0.5f);
        for(int i = 0; i < numberOfAreas; i++) {
            HashSet<NodeInfo> usedNodes = new HashSet<NodeInfo>();
            List<NodeInfo> roadsAtArea = roadNodes[i];
            int nRoadsAtArea = roadsAtArea.Count;
            for (int j = 0; j < additionalRoadsPerArea * additionalRoadsPerArea; j++) {
                // Walks alternate between horizontal and vertical, each in a random direction
                // along its axis.
                horizontal = !horizontal;
                int xIncrement;
                int yIncrement;
                //We get a direction for the current iteration
                if (horizontal) {
                    xIncrement = UnityEngine.Random.value > 0.5f ? 1 : -1;
                    yIncrement = 0;
                } else {
                    xIncrement = 0;
                    yIncrement = UnityEngine.Random.value > 0.5f ? 1 : -1;
                }
                //Select a new empty position that will have a road created in or another building
                bool buildingFound = false;
                bool flipped = false;
                bool shouldFlip = false;
                NodeInfo currentNode = NodeAt(currentX, currentY);
                // Start positions advance one grid step along x, wrapping to the next grid row and
                // back to the top once past the height.
                if (currentX > width) {
                    currentX -= width;
                    currentY += gridSizeY;
                    if (currentY > height) {
                        currentY -= height;
                    }
                } else {
                    currentX += gridSizeX;
                }
                usedNodes.Add(currentNode);
                NodeInfo previousNode = null;
                int x = currentNode.x, y = currentNode.y;
                int loops = 0;
                while (true) {
                    if (sliceClock.ElapsedMilliseconds > nextUpdateTime) {
                        nextUpdateTime = sliceClock.ElapsedMilliseconds + updateInterval;
                        yield return null;
                    }
                    loops++;
                    // Each walk is capped at 250 steps, so a walker stuck between roads still
                    // ends.
                    if (loops > 250) {
                        Debug.Log("ROAD BREAK at area " + i + " building " + j + " increment = (" + xIncrement + ", " + yIncrement + ") coordinates = (" + x + ", " + y + ") horizontal = " + horizontal);
                        break;
                    }
                    currentNode = NodeAt(x, y);
                    // NodeAt clamps to the map, so a step past an edge returns the same node
                    // again. Seeing the previous node a second time is how the walker notices it
                    // has hit the border.
                    if (previousNode == currentNode) {
                        //If we mark the same node, it means we're at the same place: we flip and see what we can do
                        if(buildingFound || flipped) {
                            break;
                        }
                        else { shouldFlip = true;}
                    }
                    previousNode = currentNode;
                    TopDownCell.CellType type = currentNode.type;
                    // Walls, gates and mission cells count as locked. If the walk has already laid
                    // road or turned around, it ends here; otherwise it turns around once.
                    if (type == TopDownCell.CellType.BlackGateWall || type == TopDownCell.CellType.BlackGateRoad
                        || type == TopDownCell.CellType.Mission) {
                        //If we found any 'locked' mark in the midway, the road ends.
                        if (buildingFound || flipped) {
                            break;
                        }
                        else { shouldFlip = true; }
                    }

                    if (!shouldFlip) {
                        if (type == TopDownCell.CellType.Building) {
                            buildingFound = true;
                            CreateRoadAtNode(currentNode, x, y);
                            ++nRoadsAtArea;
                        } else if (type == TopDownCell.CellType.Road) {
                            usedNodes.Add(currentNode);
                            if (buildingFound) {
                                if (flipped) {
                                    break;
                                } else {
                                    shouldFlip = true;
                                }
                            }
                        }
                    }

                    // The walk reverses at most once. After flipping, any further stop condition
                    // breaks the loop instead of flipping again.
                    if (shouldFlip) {
                        shouldFlip = false;
                        flipped = true;
                        buildingFound = false;
                        xIncrement *= -1;
                        yIncrement *= -1;
                    }

                    x += xIncrement;
                    y += yIncrement;
                }
            }
        }
    }
    /// <summary>
    /// Create open areas on the map (parks).First, a random node is selected, then, it will expand onto nodes using a BFS algorithm,
    /// converting as many buildings into parks as possible
    /// </summary>
    private IEnumerator CreateOpenAreas() {
        // The number of parks grows by one per ring, from inner to outer. A setting of 3 gives 3,
        // 4 and 5.
        int totalOpenAreas = openAreasPerArea;
        for (int i = 0; i < numberOfAreas; i++) {
            Queue<NodeInfo> pendingNodes = new Queue<NodeInfo>();
            List<NodeInfo> nodesAtArea = nodesPerArea[i];
            int nNodesAtArea = nodesAtArea.Count;
            for (int j = 0; j < totalOpenAreas && nNodesAtArea > 0; j++) {
                NodeInfo startingNode = nodesAtArea[UnityEngine.Random.Range(0, nNodesAtArea)];
                //If the starting node is not a valid building to transform we try with another one
                int attempts = 0;
                // Up to 15 redraws are tried to find a Building tile. If none is found, this park
                // is skipped.
                while (startingNode.type != TopDownCell.CellType.Building && attempts < 15) {
                    startingNode = nodesAtArea[UnityEngine.Random.Range(0, nNodesAtArea)];
                    attempts++;
                }
                if (startingNode.type != TopDownCell.CellType.Building) {
                    continue;
                }
                pendingNodes.Enqueue(startingNode);
                // A breadth-first fill converts every Building tile 4-connected to the start. It
                // stops at roads, walls and missions, so a park fills the whole block those
                // enclose.
                while (pendingNodes.Count > 0) {
                    if (sliceClock.ElapsedMilliseconds > nextUpdateTime) {
                        nextUpdateTime = sliceClock.ElapsedMilliseconds + updateInterval;
                        yield return null;
                    }
                    NodeInfo current = pendingNodes.Dequeue();
                    int x = current.x, y = current.y;
                    NodeInfo auxiliar;
                    if (TryConvertToOpenArea(x, y - 1, current, out auxiliar)) {
                        pendingNodes.Enqueue(auxiliar);
                    }

                    if (TryConvertToOpenArea(x - 1, y, current, out auxiliar)) {
                        pendingNodes.Enqueue(auxiliar);
                    }

                    if (TryConvertToOpenArea(x + 1, y, current, out auxiliar)) {
                        pendingNodes.Enqueue(auxiliar);
                    }

                    if (TryConvertToOpenArea(x, y + 1, current, out auxiliar)) {
                        pendingNodes.Enqueue(auxiliar);
                    }
                }
            }
            totalOpenAreas++;
        }
    }

    private bool TryConvertToOpenArea(int x, int y, NodeInfo current, out NodeInfo auxiliar) {
        auxiliar = NodeAt(x, y);
        // current != auxiliar is needed because NodeAt clamps. At a map edge, the neighbour lookup
        // returns the current node itself, and without this check the fill would try to re-convert
        // it.
        if (current != auxiliar && auxiliar.type == TopDownCell.CellType.Building) {
            auxiliar.type = TopDownCell.CellType.OpenArea;
            if (openAreaColor.a > 0)
                cityTextureMap.SetPixel(x, y, openAreaColor);
            return true;
        } else {
            return false;
        }
    }
    //--- Various helper methods

    private void MarkSurroundingAsInvalidForInteraction(int x, int y, bool surroundByRoads) {
        int index;
        for(int cY = -1; cY < 2; cY++) {
            for(int cX = -1; cX < 2; cX++) {
                if(cX == 0 && cY == 0) {
                    continue;
                }
                index = CoordinatesToIndex(x + cX, y + cY);

                // A tile not yet created gets an empty node, so the flag has somewhere to be
                // stored.
                NodeInfo c = map[index];
                if(c == null) {
                    c = new NodeInfo();
                    map[index] = c;
                }
                c.validForInteraction = false;
                // Only wall placement passes true, and this lines the wall with roads. Mission
                // points only block their neighbours.
                if (surroundByRoads) {
                    if(c.type == TopDownCell.CellType.Building) {
                        CreateRoadAtNode(c, x + cX, y + cY);
                    }
                }
            }
        }
    }

	private Vector2 CoordinatesWithInset () {
		// The integer Random.Range excludes the upper bound, so points stay at least inset tiles
		// from every edge.
		return new Vector2(UnityEngine.Random.Range(inset, width - inset), UnityEngine.Random.Range(inset, height - inset));
	}

    private int CoordinatesToIndex(Vector2 coordinates) {
        return CoordinatesToIndex(coordinates.x, coordinates.y);
    }
    private int CoordinatesToIndex(float x, float y) {
        x = Mathf.Clamp(x, 0, width - 1);
        y = Mathf.Clamp(y, 0, height - 1);
        // Converts to a row-major index (x + y * width). Both coordinates are clamped first, so a
        // position off the map resolves to the nearest edge tile instead of throwing. With width
        // 100, (3, 2) gives 203, and (-1, 2) gives 200.
        return Mathf.FloorToInt(x + y * width);
    }

    private NodeInfo NodeAt(int x, int y) {
        x = Mathf.Clamp(x, 0, width - 1);
        y = Mathf.Clamp(y, 0, height - 1);
        // Clamps the same way as CoordinatesToIndex. A neighbour lookup past an edge returns the
        // edge node itself, so callers can probe x - 1 or x + 1 without a bounds check.
        return map[x + y * width];
    }
    private Vector2 CoordinatesAtIndex(int index) {
        if (index < 0 || index >= map.Length) {
            return Vector2.zero;
        }
        float findex = index;
        int x = Mathf.FloorToInt(findex / height);
        int y = (int) (findex - x * height);
        return new Vector2(x, y);
    }

	private void InitializeColorsForCellTypes () {
		CellTypeToColor current;
		for(int i = 0; i < colorsPerCellType.Length; i++) {
			current = colorsPerCellType[i];
			switch (current.type) {
                case TopDownCell.CellType.Road:
                // Road and gate roads share one colour. If the array lists a type twice, the last
                // entry wins.
                case TopDownCell.CellType.BlackGateRoad:
                    roadColor = current.color;
                    break;
				case TopDownCell.CellType.BlackGateWall:
					wallColor = current.color;
					break;
				case TopDownCell.CellType.Hive:
                case TopDownCell.CellType.Mission:
                        missionColor = current.color;
					break;
				case TopDownCell.CellType.OpenArea:
					openAreaColor = current.color;
					break;
				default:
					break;
			}
		}
	}
    public Texture2D GetTextureMap() {
        return cityTextureMap;
    }
    public Texture2D GetAreasTextureMap() {
        return cityAreasTextureMap;
    }
	public delegate void CreatorEvent(CityStructureCreator creator);
	#region implemented abstract members of LevelBuilder
	public override float GetProgress () {
		return progress;
	}
	#endregion
	#region implemented abstract members of LevelBuilder
	/// <summary>
	/// Reports the tile count of the map.
	/// </summary>
	public override int RoomsInMainPath () {
		return height * width;
	}
	public Vector2 GetFinalPosition () {
		return centerCoordinates;
	}
	#endregion
}
