using System;
using System.Collections.Generic;
using UnityEngine;

namespace AI.Pathfinding
{
    /// <summary>
    /// A node of an AI graph: a position and the connections that leave it. Each connection has
    /// this node as its a end and the neighbour as its b end.
    /// </summary>
    [Serializable]
    public class AIGraphNode
    {
        /// <summary>
        /// Where the node lies; connection costs are the distances between these positions.
        /// </summary>
        public Vector3 position;

        /// <summary>
        /// A disabled node is skipped by searches.
        /// </summary>
        public bool enabled = true;

        /// <summary>
        /// The outgoing connections, one per neighbour.
        /// </summary>
        public List<AIGraphConnection> connections = new List<AIGraphConnection>();

        /// <summary>
        /// Adds a one-way connection to the neighbour. A neighbour already connected, this node
        /// itself and null are ignored, so repeated two-way linking never duplicates a connection.
        /// </summary>
        public void AddNeighbour(AIGraphNode neighbour)
        {
            if (neighbour == null || neighbour == this)
            {
                return;
            }

            for (int i = 0; i < connections.Count; i++)
            {
                if (connections[i].b == neighbour)
                {
                    return;
                }
            }

            connections.Add(new AIGraphConnection(this, neighbour));
        }

        /// <summary>
        /// Removes every outgoing connection. Connections that other nodes hold to this one stay.
        /// </summary>
        public void RemoveNeighbours()
        {
            connections.Clear();
        }
    }
}
