using System.Collections.Generic;
using UnityEngine;
using AI.Pathfinding;

/// <summary>
/// The road graph of the top-down city. It holds one node per road tile of the city map kept by
/// the GameSessionManager, linked to the road tiles beside it, and answers the shortest route
/// along the roads between two points (A* on the connection costs).
/// </summary>
public class TopDownGraph : MonoBehaviour
{
    /// <summary>
    /// The graph of the current level, or null when the level has none.
    /// </summary>
    public static TopDownGraph instance { get; protected set; }

    /// <summary>
    /// The map the nodes were built from; the nodes are rebuilt when the session holds another.
    /// </summary>
    protected CityStructureCreator.NodeInfo[] builtMap;
    protected List<AIGraphNode> nodes = new List<AIGraphNode>();

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// The route from the road node closest to from, along the roads, to the road node closest to
    /// to, ending with to itself. From is not included. Without a map, or when the roads do not
    /// join the two nodes, the list only holds to.
    /// </summary>
    public List<Vector3> GetPath(Vector3 from, Vector3 to)
    {
        UpdateGraph();

        List<Vector3> path = new List<Vector3>();
        AIGraphNode start = ClosestNode(from);
        AIGraphNode goal = ClosestNode(to);
        if (start != null && goal != null)
        {
            FindPath(start, goal, path);
        }
        path.Add(to);
        return path;
    }

    /// <summary>
    /// Builds the nodes from the session's city map when it changed. Node (x, y) sits where the
    /// decorator places that cell: the level bounds' min corner plus x and y cells.
    /// </summary>
    protected void UpdateGraph()
    {
        if (!GameSessionManager.instanceAvailable)
        {
            return;
        }

        int width = 0;
        int height = 0;
        Vector2 cellSize = Vector2.zero;
        Bounds levelBounds = new Bounds();
        Vector2 finalPosition = Vector2.zero;
        CityStructureCreator.NodeInfo[] map = GameSessionManager.instance.GetCurrentMapInfo(ref width, ref height, ref cellSize, ref levelBounds, ref finalPosition);
        if (map == builtMap)
        {
            return;
        }

        builtMap = map;
        nodes.Clear();
        if (map == null || map.Length < width * height)
        {
            return;
        }

        AIGraphNode[] grid = new AIGraphNode[width * height];
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                CityStructureCreator.NodeInfo info = map[x + y * width];
                if (info == null || !IsRoad(info.type))
                {
                    continue;
                }

                AIGraphNode node = new AIGraphNode();
                node.position = levelBounds.min + new Vector3(x * cellSize.x, y * cellSize.y, 0);
                grid[x + y * width] = node;
                nodes.Add(node);

                // Linking each node with the ones on its left and below joins every pair once.
                Link(node, x > 0 ? grid[x - 1 + y * width] : null);
                Link(node, y > 0 ? grid[x + (y - 1) * width] : null);
            }
        }
    }

    protected static bool IsRoad(TopDownCell.CellType type)
    {
        return type == TopDownCell.CellType.Road || type == TopDownCell.CellType.BlackGateRoad;
    }

    protected static void Link(AIGraphNode a, AIGraphNode b)
    {
        if (b == null)
        {
            return;
        }
        a.AddNeighbour(b);
        b.AddNeighbour(a);
    }

    /// <summary>
    /// The enabled node closest to the position on the XY plane, or null when there is none.
    /// </summary>
    protected AIGraphNode ClosestNode(Vector3 position)
    {
        AIGraphNode closest = null;
        float closestSqrDistance = float.MaxValue;
        for (int i = 0; i < nodes.Count; i++)
        {
            AIGraphNode node = nodes[i];
            if (!node.enabled)
            {
                continue;
            }

            float sqrDistance = ((Vector2)(node.position - position)).sqrMagnitude;
            if (sqrDistance < closestSqrDistance)
            {
                closestSqrDistance = sqrDistance;
                closest = node;
            }
        }
        return closest;
    }

    /// <summary>
    /// A* from start to goal over enabled nodes and connections, with the straight-line distance
    /// as the estimate. Appends the positions of the route, start and goal included, to path and
    /// returns whether a route exists.
    /// </summary>
    protected static bool FindPath(AIGraphNode start, AIGraphNode goal, List<Vector3> path)
    {
        Dictionary<AIGraphNode, float> costSoFar = new Dictionary<AIGraphNode, float>();
        Dictionary<AIGraphNode, AIGraphNode> cameFrom = new Dictionary<AIGraphNode, AIGraphNode>();
        HashSet<AIGraphNode> closed = new HashSet<AIGraphNode>();
        PriorityQueue<AIGraphNode, float> open = new PriorityQueue<AIGraphNode, float>();

        costSoFar[start] = 0f;
        open.Enqueue(start, Vector3.Distance(start.position, goal.position));

        while (open.Count > 0)
        {
            AIGraphNode current = open.Dequeue();
            if (current == goal)
            {
                int insertAt = path.Count;
                for (AIGraphNode node = goal; node != null; cameFrom.TryGetValue(node, out node))
                {
                    path.Insert(insertAt, node.position);
                }
                return true;
            }

            // A node can be queued more than once; only its cheapest entry is expanded.
            if (!closed.Add(current))
            {
                continue;
            }

            List<AIGraphConnection> connections = current.connections;
            for (int i = 0; i < connections.Count; i++)
            {
                AIGraphConnection connection = connections[i];
                AIGraphNode next = connection.b;
                if (!connection.enabled || next == null || !next.enabled || closed.Contains(next))
                {
                    continue;
                }

                float cost = costSoFar[current] + connection.cost;
                float known;
                if (costSoFar.TryGetValue(next, out known) && known <= cost)
                {
                    continue;
                }

                costSoFar[next] = cost;
                cameFrom[next] = current;
                open.Enqueue(next, cost + Vector3.Distance(next.position, goal.position));
            }
        }
        return false;
    }
}
