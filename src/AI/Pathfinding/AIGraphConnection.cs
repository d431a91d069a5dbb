/*
 * Links two graph nodes. The cost is the distance between their positions, recomputed when either
 * endpoint is set while the other already exists.
 */
using UnityEngine;

namespace AI.Pathfinding{
	public class AIGraphConnection {

		public AIGraphNode _a;
		public AIGraphNode _b;

		public float cost;

		public bool enabled = true;

		public AIGraphConnection(AIGraphNode a_, AIGraphNode b_){
			a = a_;
			b = b_;
		}

		public AIGraphNode a{
			get{
				return _a;
			}
			set{

				// Null assignments are ignored, so an endpoint that has been set can never be
				// cleared.
				if(value != null)	{
					_a = value;

					if(_b != null){
						cost = CalculateCost();
					}
				}

			}
		}

		public AIGraphNode b{
			get{
				return _b;
			}
			set{
				if(value != null)	{
					_b = value;

					if(_a != null){
						cost = CalculateCost();
					}
				}
			}
		}

		protected float CalculateCost(){
			return Vector3.Distance(_a.position, _b.position);
		}

	}
}
