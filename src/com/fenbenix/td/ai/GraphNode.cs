/*
 * Holds a weighted graph of waypoints. Graph owns a NodeList; each GraphNode keeps its neighbor
 * list and a cost per neighbor, keyed by that neighbor's Key; Node carries the waypoint, its keys,
 * public per-node flags and a PathParent link that callers set. GenerateEdges links every pair of
 * nodes closer than a limit and uses the squared distance between the waypoints' transforms as the
 * cost. Keys come from the transform name, so nodes are told apart by name. The Gizmo methods draw
 * nodes and links with Unity's Gizmos.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace com.fenbenix.td.ai {
    public class Graph<T> : System.Collections.Generic.IEnumerable<Node<T>> where T : IWaypoint {
        NodeList<T> nodeSet;

        public Graph() : this(null) { }
        public Graph(NodeList<T> nodeSet) {
            if (nodeSet == null)
                this.nodeSet = new NodeList<T>();
            else
                this.nodeSet = nodeSet;
        }

        IEnumerator<Node<T>> IEnumerable<Node<T>>.GetEnumerator() { return Nodes.GetEnumerator(); }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public void AddNode(GraphNode<T> node) {
            nodeSet.Add(node);
        }

        public void AddNode(T value) {
            nodeSet.Add(new GraphNode<T>(value));
        }

        /// <summary>
        /// Adds a one-way link and stores the int cost as float. Neighbors.Add does not check for
        /// duplicates, so linking the same pair twice lists the neighbor twice while its cost entry
        /// is overwritten.
        /// </summary>
        public void AddDirectedEdge(GraphNode<T> from, GraphNode<T> to, int cost) {
            from.Neighbors.Add(to);
            from.Costs[to.Key] = cost;
        }

        /// <summary>
        /// Links both ways with the same cost. Costs are keyed by Key, a hash of the transform
        /// name, so two neighbors with equal keys share one cost entry.
        /// </summary>
        public void AddUndirectedEdge(GraphNode<T> from, GraphNode<T> to, float cost) {
            from.Neighbors.Add(to); from.Costs[to.Key] = cost;
            to.Neighbors.Add(from); to.Costs[from.Key] = cost;
        }

        public bool Contains(T value) {
            return nodeSet.FindByValue(value) != null;
        }

        /// <summary>
        /// Every node in the set must be a GraphNode, since the found node and each remaining node
        /// are cast to it. Only the first occurrence in each neighbor list is removed.
        /// </summary>
        public bool Remove(T value) {
            GraphNode<T> nodeToRemove = (GraphNode<T>)nodeSet.FindByValue(value);
            if (nodeToRemove == null)
                return false; // node not found; do nothing

            // remove the node from the nodeset
            nodeSet.Remove(nodeToRemove);

            // remove all references to it from other nodes
            foreach (GraphNode<T> gnode in nodeSet) {
                int index = gnode.Neighbors.IndexOf(nodeToRemove);
                if (index != -1) {
                    gnode.Neighbors.RemoveAt(index);
                    gnode.Costs.Remove(nodeToRemove.Key);
                }
            }
            return true;
        }

        /// <summary>
        /// Pushes all nodes, then pops one at a time and compares it only with those still on the
        /// stack, so each unordered pair is checked once. The cost is the squared distance,
        /// compared with the squared limit so no square root is needed: with a limit of 10, nodes 6
        /// apart give 36 &lt; 100 and are linked with cost 36. Pairs already linked are skipped, so
        /// repeated calls add no duplicate links.
        /// </summary>
        public bool GenerateEdges(float costLimit) {

            if (Nodes.Count > 0) {
                Stack<GraphNode<T>> stack = new Stack<GraphNode<T>>();

                foreach (GraphNode<T> item in Nodes) {
                    stack.Push(item);
                }
                do {
                    GraphNode<T> elem = stack.Pop();
                    foreach (GraphNode<T> item in stack) {
                        if (!elem.Neighbors.Contains(item)) {
                            float cost = (elem.Value.info.transform.position - item.Value.info.transform.position).sqrMagnitude;
                            if (cost < costLimit * costLimit) AddUndirectedEdge(elem, item, cost);
                        }
                    }
                }
                while (stack.Count != 0);
            }


            return false;
        }

        public NodeList<T> Nodes {
            get {
                return nodeSet;
            }
        }

        public int Count {
            get { return nodeSet.Count; }
        }

        private IEnumerator<Node<T>> GetEnumerator() {
            return Nodes.GetEnumerator();
        }


    }

    public class GraphNode<T> : Node<T> where T : IWaypoint {
        Dictionary<int, float> costs;

        public GraphNode() { }
        public GraphNode(T value) : base(value) { }


        public GraphNode(T value, NodeList<T> neighbors) : base(value, neighbors) { }

        /// <summary>
        /// Creates the base neighbor list on first read, so reads through this property never
        /// return null.
        /// </summary>
        public NodeList<T> Neighbors {
            get {
                if (base.Neighbors == null) base.Neighbors = new NodeList<T>();
                return base.Neighbors;
            }
        }

        /// <summary>
        /// Created on first read and keyed by neighbor Key, as filled by the edge methods.
        /// </summary>
        public Dictionary<int, float> Costs {
            get {
                if (costs == null) costs = new Dictionary<int, float> { };
                return costs;
            }
        }

        /// <summary>
        /// Draws once per neighbor: a blue sphere of radius 3 at this node and a red line to that
        /// neighbor. A node without neighbors draws nothing.
        /// </summary>
        public void GizmoDraw()
        {
            foreach (GraphNode<T> item in Neighbors) {
                Gizmos.color = Color.blue;
                if (Value.info.transform != null) Gizmos.DrawSphere(Value.info.transform.position, 3f);
                Gizmos.color = Color.red;
                if (Value.info.transform != null) Gizmos.DrawLine(Value.info.transform.position, item.Value.info.transform.position);
            }
        }

        /// <summary>
        /// Marks this node in the given color and draws a line to nodeNext when it is not null.
        /// </summary>
        public void GizmoPathDraw(Color color, Node<T> nodeNext) {
            Gizmos.color = color;
            if (Value.info.transform != null) Gizmos.DrawSphere(Value.info.transform.position, 3f);
            if (nodeNext != null) Gizmos.DrawLine(Value.info.transform.position, nodeNext.Value.info.transform.position);
        }
    }

    public class Node<T> where T : IWaypoint {
        T _data;
        public bool isVisited;
        NodeList<T> _neighbors;

        int _key = 0;
        public bool occupied = false;
        public bool isLockPath = false;
        public Node<T> PathParent = null;
        string _stringKey;


        public Node() { }
        public Node(T data) : this(data, null) { }
        public Node(T data, NodeList<T> neighbors) {
            _data = data;
            _neighbors = neighbors;
            // Key is the hash of the transform name and stringKey is the name itself. The
            // parameterless constructor leaves Key at 0 and stringKey null.
            _key = (data.info).transform.name.GetHashCode();
            _stringKey = data.info.transform.name;
        }

        public T Value {
            get { return _data; }
            set { _data = value; }
        }

        public NodeList<T> Neighbors {
            get { return _neighbors; }
            set { _neighbors = value; }
        }

        public int Key {
            get { return _key; }
            set { _key = value; }
        }

        public string stringKey {
            get { return _stringKey; }
            set { _stringKey = value; }
        }

    }

    public class NodeList<T> : List<Node<T>> where T : IWaypoint {

        public NodeList() : base() { }
        /// <summary>
        /// Fills the list with initialSize null entries rather than only reserving capacity.
        /// </summary>
        public NodeList(int initialSize) {
            // Add the default nodes
            for (int i = 0; i < initialSize; i++)
                base.Add(default(Node<T>));
        }

        public Node<T> FindByValue(T value) {
            // search the list for the value
            foreach (Node<T> node in this)
                if (node.Value.Equals(value))
                    return node;


               // if we reached here, we didn't find a matching node
            return null;
        }

        /// <summary>
        /// Compares the hash first and then the name, so two names with the same hash are still
        /// told apart.
        /// </summary>
        public Node<T> FindByKey(string value) {
            int key = value.GetHashCode();
            // search the list for the value
            foreach (Node<T> node in this)
                if (node.Key == key && node.stringKey ==value)
                    return node;


            // if we reached here, we didn't find a matching node
            return null;
        }
    }
}
