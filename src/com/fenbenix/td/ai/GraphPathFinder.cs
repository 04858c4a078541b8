/*
 * Finds least-cost routes between waypoint nodes with Dijkstra's algorithm. After a graph is set
 * by InitWithGraph or InitWithNodes, ShortestPath resets the per-search distance and predecessor
 * tables. It then settles the nearest unsettled node each round, and finally walks the
 * predecessors back from the end.
 */
namespace com.fenbenix.td.ai
{
	public class GraphPathFinder<T> where T : IWaypoint 
	{
		private Graph<T> _graph;
		private System.Collections.Generic.IDictionary<int, float> _dist;
		private System.Collections.Generic.IDictionary<int, object> _route;

		public GraphPathFinder()
		{}

		/// <summary>
		/// An empty graph is ignored, and any earlier graph is kept.
		/// </summary>
		public void InitWithGraph(Graph<T> graph)
		{
			if (graph.Nodes.Count < 1) 
			{ 
				return;
			}

			_graph = graph;
		}

		/// <summary>
		/// An empty list returns null and keeps the current graph.
		/// </summary>
		public Graph<T> InitWithNodes(System.Collections.Generic.List<T> nodes)
		{
			if (nodes.Count < 1) 
			{ 
				return null;
			}
						
			Graph<T> g = new Graph<T>();
			foreach (var node in nodes)
			{
				g.AddNode(node);
			}

			g.GenerateEdges(80f); 
			_graph = g;

			return g;
		}

		/// <summary>
		/// Every node starts at float.MaxValue with no predecessor, so the start, at zero, is
		/// settled first.
		/// </summary>
		void InitDistRouteTables(Node<T> start)
		{
			_dist = new System.Collections.Generic.Dictionary<int, float>();
			_route = new System.Collections.Generic.Dictionary<int, object>();

			foreach(var node in _graph.Nodes)
			{
				if(!_dist.ContainsKey(node.Key))
				{
					_dist.Add(node.Key, float.MaxValue);
					_route.Add(node.Key, null);
				}
			}

			_dist[start.Key] = 0f;
		}

		bool Relax(Node<T> fromNode, Node<T> toNode, float cost)
		{
			float distU = _dist[fromNode.Key];
			float distV = _dist[toNode.Key];
			
			// Entering an occupied node costs 1e+06 instead of the edge cost, so such a node is
			// avoided but can still be reached.
			if (distV > distU + (toNode.occupied ? 1e+06f : cost))
			{
				_dist[toNode.Key] = distU + (toNode.occupied ? 1e+06f : cost);

				_route[toNode.Key] = fromNode;

				return true;
			}

			return false;
		}

		Node<T> GetMin(System.Collections.Generic.List<Node<T>> nodes)
		{
			float min = float.MaxValue;
			Node<T> m = null;

			foreach (var node in nodes)
			{
				// Because the test is <=, the last of several tied nodes is chosen, so a node is
				// returned even when all remain at float.MaxValue.
				if(_dist[node.Key] <= min)
				{
					min = _dist[node.Key];
					m = node;
				}
			}

			return m;
		}
				
		public System.Collections.Generic.List<Node<T>> ShortestPath(Node<T> start, Node<T> end)
		{
			if (start == end)
			{
				com.fenbenix.td.utils.Logger.LogInfo("There's no shortest path: start " + start.stringKey + " and end " + end.stringKey + " nodes are equal.");
				System.Collections.Generic.List<Node<T>> shortestPath = new System.Collections.Generic.List<Node<T>> ();
				shortestPath.Add (start);
				return shortestPath;
			}

			InitDistRouteTables(start);

			// Initialize the queue with all nodes.
			System.Collections.Generic.List<Node<T>> Q = _graph.Nodes.ConvertAll(input => input);
			bool destinationFound = false;
			while (Q.Count > 0)  // exit condition
			{
				Node<T> u = GetMin(Q);
				Q.Remove(u);
				if (u.Neighbors == null)
				{
					com.fenbenix.td.utils.Logger.LogWarning("WARNING: No neighbors for node " + u.stringKey);
					continue;
				}
				foreach (var node in u.Neighbors)
				{
					var nodeT = (GraphNode<T>)(object)node;
					// The edge cost is read from the neighbour's Costs, keyed by the node being
					// settled.
					if(Relax(u, nodeT, nodeT.Costs[u.Key]))
					{
						if (nodeT == end)
							destinationFound = true;
					}
				}
			}
			
			if( _route.Count > 0)
			{
				if (destinationFound)
				{
					System.Collections.Generic.List<Node<T>> shortestPath = new System.Collections.Generic.List<Node<T>>();
					Node<T> node = end;
					// Collects predecessors back to the start; for example, route A->B->C gives
					// [B, A], which is reversed to [A, B] and then has the end appended to give
					// [A, B, C].
					do
					{
						node = (Node<T>)_route[node.Key];
						shortestPath.Add(node);
					} while (node.Key != start.Key);
					
					shortestPath.Reverse();
					shortestPath.Add(end);
					
					return shortestPath;
				}
			}

			// Returns null when no relaxation ever improved the end node.
			return null;			
		}
	}
}
