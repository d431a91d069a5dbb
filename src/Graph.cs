using UnityEngine;
using System.Collections.Generic;
using AI.Pathfinding;

/// <summary>
/// Manages the node graph of the level
/// </summary>
public class Graph : MonoBehaviour {

	[SerializeField]public AIGraphNode[] nodes = new AIGraphNode[0];

	/// <summary>
	/// Set in Awake. The static methods need some Graph to have awoken, and the last one to wake
	/// wins.
	/// </summary>
	private static Graph graph;

	/// <summary>
	/// Layer mask of the obstacles checked when optimizing paths
	/// </summary>
	private static int layerMaskValue;


	private void Awake(){
		graph = this;

		// layer mask
		layerMaskValue = 1 << LayerMask.NameToLayer("PathPreprocessor");
	}
	
	public static AIGraphNode NodeClosestToPosition(Vector3 position){
		return NodeClosestToPosition(position, false);
	}

	/// <summary>
	/// Linear scan over squared distances. Ties keep the earlier node, and the result is null when
	/// no node qualifies.
	/// </summary>
	public static AIGraphNode NodeClosestToPosition(Vector3 position, bool shouldBeEnabled){
		float minDistance = float.PositiveInfinity;
		AIGraphNode minNode = null;

		for (int i = 0; i < graph.nodes.Length; i++) {
			AIGraphNode node = graph.nodes[i];

			if(shouldBeEnabled && !node.enabled){
				continue;
			}

			// calcualte the sqrMagnitude beause is is cheaper than magnitude
			float distance = (node.position - position).sqrMagnitude;
			
			if(distance < minDistance){
				minDistance = distance;
				minNode = node;

			}
		}

		return minNode;
	}

	/// <summary>
	/// finalPosition is appended to the caller's list. Lists shorter than 3 come back as they are.
	/// Otherwise it greedily skips points while a straight ray stays clear of the PathPreprocessor
	/// layer. For A,B,C,D with A→C clear and A→D blocked, it keeps A, then C, then continues from
	/// C.
	/// </summary>
	public static List<Vector3> OptimizePath(List<Vector3> path, Vector3 finalPosition){
		path.Add(finalPosition);
		
		if(path.Count < 3){
			return path;
		}
		
		List<Vector3> results = new List<Vector3>(path.Count);
		
		results.Add(path[0]);
		
		RaycastHit hit;
		Vector3 origin;

		for(int i = 0; i < path.Count - 1; ) {
			origin = path[i];

			int j = i + 2;
			for (; j < path.Count; j++) {

				Vector3 direction = path[j] - origin;
				if(Physics.Raycast(origin, direction, out hit, direction.magnitude, layerMaskValue)){
					//We hit something
					break;
				}


			}

			// j is the first blocked index or Count, so j-1 is the farthest visible point. It is
			// always at least i+1, so the loop advances.
			i = j - 1;
			results.Add(path[i]);

		}
		
		return results;
		
	}
}
