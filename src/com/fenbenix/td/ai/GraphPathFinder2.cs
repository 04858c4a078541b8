/*
 * Builds an undirected weighted graph from waypoint nodes and, for each destination vertex,
 * computes shortest routes from every vertex toward it. Results are cached in arrays of
 * PathToVertex indexed by vertex index. Each record keeps two independent result sets: one for the
 * real occupancy state and one for a preview occupancy set supplied to UpdateAllPreviewPaths. Both
 * are copied into VectorNode objects that callers read. InitWays registers the way endpoints and
 * recomputes all paths; UpdateLockedNodes then runs a bridge and cut-vertex search and marks nodes
 * whose removal separates a way's endpoints.
 */
namespace com.fenbenix.td.ai
{
  using System;
  using System.Linq;
  using com.fenbenix.td.core;
  using System.Collections;
  using com.fenbenix.td.utils;
  using System.Collections.Generic;
  using Logger = com.fenbenix.td.utils.Logger;
  using com.fenbenix.td.entities.enemies;

  public class GraphPathFinder2<T> where T : IWaypoint
  {
    /// <summary>
    /// Keyed by destination vertex. Each array has one entry per graph vertex, addressed by
    /// Vertex.index, and is reset and reused on every recomputation.
    /// </summary>
    private Dictionary<Vertex, PathToVertex[]> _pathCache = new Dictionary<Vertex, PathToVertex[]>();
    /// <summary>
    /// Guards the DFS scratch state (used, tin, fup, isCutVertex, isBridge) and the locked-node
    /// pass; path computations lock on this instance instead.
    /// </summary>
    private object _dsfSync = new object();
    private Vertex[] _graph;
    private Dictionary<string, Vertex> _vertexDict;
    /// <summary>
    /// Way segments sorted by group index, or null when InitWays received no ways.
    /// </summary>
    private VertexPair[] _ways;

    /// <summary>
    /// Runs in two passes: first one Vertex per node keyed by stringKey, then edges and indices, so
    /// neighbour lookups can find vertices created for nodes enumerated later.
    /// </summary>
    public GraphPathFinder2(IEnumerable<Node<T>> nodes)
    {
      _vertexDict = new Dictionary<string, Vertex>();
      Vertex v;
      foreach (Node<T> node in nodes)
      {
        v = new Vertex();
        v.node = node;

        // Duplicates are only logged; Dictionary.Add then throws for the repeated key, so
        // construction stops there.
        if ( _vertexDict.ContainsKey(node.stringKey))
        {
          Logger.LogError("ERROR: Found duplicate of field tile name " + node.stringKey);
        }

        _vertexDict.Add(node.stringKey, v);
      }

      // Indices follow the dictionary's value enumeration order, and every path array and visit
      // array is addressed by them.
      _graph = new Vertex[_vertexDict.Count];
      int i = 0;
      foreach (Vertex vert in _vertexDict.Values)
      {
        // Build and obstacle vertices get an empty edge array, so a search can step onto them from
        // a neighbour but never continue from them.
        if (vert.IsPathNode)
        {
          var node = vert.node;
          if (node.Neighbors != null)
          {
            var edges = new List<Edge>(node.Neighbors.Count);
            for (int j = 0; j < node.Neighbors.Count; j++)
            {
              Node<T> eNode = node.Neighbors[j];
              if (!vert.IsPathNode)
                continue;

              v = _vertexDict[eNode.stringKey];
              // If the neighbour already built its edges, its Edge object is reused, so both
              // directions share one cost and one isBridge flag; otherwise a new edge is made,
              // which the neighbour may reuse later.
              Edge e = v.FindEdgeTo(vert);
              if (e == null)
              {
                e = new Edge(vert, v);
                // Cost is one plus the neighbour's Costs entry for this node when the neighbour is
                // a GraphNode; for example, an entry of 2 gives cost 3. Other node types give cost
                // 1.
                e.cost = (eNode is GraphNode<T> ? (eNode as GraphNode<T>).Costs[node.Key] : 0) + 1;
              }
              edges.Add(e);
            }
            vert.edges = edges.ToArray();
          }
          else
            vert.edges = new Edge[0];
        }
        else
          vert.edges = new Edge[0];

        _graph[i] = vert;
        vert.index = i;
        i++;
      }
    }
    
    #region Paths

    /// <summary>
    /// Dijkstra-style search outward from start, which is the route destination, writing only the
    /// fields chosen by isPreview. Each record's prev link points one step closer to start, so
    /// following prev links from any vertex leads to the destination. A cache miss gets a fresh
    /// array from TryGetFromCache; a hit is reset below.
    /// </summary>
    private PathToVertex[] FindPathsFrom(Vertex start, bool isPreview)
    {
      PathToVertex[] paths = null;

      if (TryGetFromCache(start, ref paths))
      {
        // isVisited is shared by both modes: null means undiscovered, false means queued in
        // checkList, and true means settled.
        for (int i = 0; i < paths.Length; i++)
        {
          paths[i].SetCost(float.PositiveInfinity, isPreview);
          paths[i].SetVertexCount(0, isPreview);
          paths[i].SetContainsOccupiedNodes(false, isPreview);
          paths[i].isVisited = null;
          paths[i].SetPrevPath(null, null, isPreview);
        }
      }

      var checkList = new List<PathToVertex>(8);
      PathToVertex path = paths[start.index];
      path.SetCost(0, isPreview);
      path.SetVertexCount(0, isPreview);
      path.isVisited = false;
      while(true)
      {
        Vertex vertex = path.vertex;
        for (int j = 0; j < vertex.edges.Length; j++)
        {
          var nextPath = paths[vertex.edges[j].GetVertex(vertex).index];
          if (!nextPath.isVisited.HasValue || nextPath.isVisited.Value)
          {
            // The new cost adds the edge cost and the neighbour's weight, which is 1 when free and
            // 1e6 when occupied, so occupied vertices are avoided while another route exists but
            // stay reachable. For example, cost 0 plus an edge of 1 into a free vertex gives 2.
            float newntCost = path.GetCost(isPreview) + vertex.edges[j].cost + nextPath.vertex.Weight(isPreview);
            if (nextPath.GetCost(isPreview) > newntCost)
            {
              nextPath.SetCost(newntCost, isPreview);
              nextPath.SetPrevPath(path, vertex.edges[j], isPreview);
              nextPath.SetVertexCount(path.GetVertexCount(isPreview) + 1, isPreview);
              // Set when any vertex between this one and start, start included, is occupied; the
              // neighbour's own occupation is not counted.
              nextPath.SetContainsOccupiedNodes(path.GetContainsOccupiedNodes(isPreview) || path.vertex.Occupied(isPreview), isPreview);
              // nextPath.prev не всегда по последнему минимальному пути 
            }

            if (!nextPath.isVisited.HasValue)
            {
              checkList.Add(nextPath);
              nextPath.isVisited = false;
            }
          }
        }

        path.isVisited = true;
        // Start is never in checkList, so removing it does nothing. The loop ends when nothing is
        // queued, leaving unreachable vertices at infinite cost with no prev link.
        checkList.Remove(path);
        if (checkList.Count > 0)
          path = GetMin(checkList, isPreview);
        else
          break;
      }

      // Next vector is the vectorNode one step toward the destination, or null at the destination
      // and at unreachable vertices.
      for (int i = 0; i < paths.Length; i++)
      {
        paths[i].vectorNode.SetNextVector(paths[i].GetPrevPath(isPreview) == null ? null : paths[i].GetPrevPath(isPreview).vectorNode, isPreview);
        paths[i].vectorNode.SetPathCost(paths[i].GetCost(isPreview), isPreview);
        paths[i].vectorNode.SetNodesCount(paths[i].GetVertexCount(isPreview), isPreview);
        paths[i].vectorNode.SetContainsOccupiedNodes(paths[i].GetContainsOccupiedNodes(isPreview), isPreview);
      }

      return paths;
    }

    /// <summary>
    /// Поиск минимального пути. Если повторить причину дистанции, то не всегда находится минимальный(необходимо обратить внимание)
    /// </summary>
    /// <param name="list">checkList (всегда новый или по удаляемому prevPath итерации)</param>
    /// <returns></returns>
    private PathToVertex GetMin(IList<PathToVertex> list, bool isPreview) 
    {
      // Linear scan for the lowest cost in the chosen mode; on ties the earliest entry in list
      // order wins.
      var path = list[0];
      var count = list.Count;
      for (var i = 1; i < count; i++)
      {
        if (path.GetCost(isPreview) > list[i].GetCost(isPreview))
        {
          path = list[i];
        }
      }
      return path;
    }
    #endregion

    /// <summary>
    /// Returns the cached array for start, creating and registering a fresh one on a miss.
    /// </summary>
    private PathToVertex[] GetFromCache(Vertex start)
    {
      PathToVertex[] result = null;
      TryGetFromCache(start, ref result);
      return result;
    }

    /// <summary>
    /// On a miss, creates an array with infinite cost in both modes and null isVisited, stores it
    /// under start and returns false. Either way, paths is non-null afterwards.
    /// </summary>
    private bool TryGetFromCache(Vertex start, ref PathToVertex[] paths)
    {
      if (!_pathCache.TryGetValue(start, out paths))
      {
        paths = new PathToVertex[_graph.Length];
        for (int i = 0; i < _graph.Length; i++)
        {
          PathToVertex vp = new PathToVertex(_graph[i]);
          vp.SetCost(float.PositiveInfinity, true);
          vp.SetCost(float.PositiveInfinity, false);
          vp.isVisited = null;
          paths[i] = vp;
        }
        _pathCache.Add(start, paths);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Same initialisation as TryGetFromCache, but only registers the array; returns true when
    /// start was newly added. Registered destinations are the ones UpdateAllPreviewPaths
    /// recomputes.
    /// </summary>
    private bool AddToCache(Vertex start)
    {
      if (!_pathCache.ContainsKey(start))
      {
        var paths = new PathToVertex[_graph.Length];
        for (int i = 0; i < _graph.Length; i++)
        {
          PathToVertex vp = new PathToVertex(_graph[i]);
          vp.SetCost(float.PositiveInfinity, true);
          vp.SetCost(float.PositiveInfinity, false);
          vp.isVisited = null;
          paths[i] = vp;
        }
        _pathCache.Add(start, paths);

        return true;
      }

      return false;
    }

    private int _dsfTimer;
    /// <summary>
    /// Recursive low-link DFS: tin is discovery time, and fup is the smallest tin reachable from
    /// the subtree through back edges. Vertices occupied in the real state are treated as absent. A
    /// child with fup &gt;= current.tin makes current a cut vertex, and fup &gt; tin makes the edge
    /// a bridge.
    /// </summary>
    private void DepthFirstSearch(Vertex current, Vertex parent)
    {
      current.used = true;
      current.tin = current.fup = _dsfTimer++;

      bool containsChildren = false;
      for (int i = 0; i < current.edges.Length; i++)
      {
        var edge = current.edges[i];
        var to = edge.GetVertex(current);

        if (to == parent || to.Occupied(false))
          continue;

        if (to.used)
        {
          current.fup = Math.Min(current.fup, to.tin);
        }
        else
        {
          DepthFirstSearch(to, current);
          current.fup = Math.Min(current.fup, to.fup);

          if (to.fup >= current.tin && parent != null)
          {
            current.isCutVertex = true;
          }

          if (to.fup > current.tin)
          {
            edge.isBridge = true;
          }

          containsChildren = true;
        }
      }

      // The root skips the child test above and is flagged as a cut vertex whenever it has at
      // least one DFS child.
      if (parent == null)
      {
        if (containsChildren)
          current.isCutVertex = true;
      }
    }

    /// <summary>
    /// Breadth-first flood from start that skips occupied vertices and ignore, marking reached
    /// vertices in the caller's graph-sized visit array; start itself is always marked.
    /// </summary>
    private void VisitAllVertex(Vertex start, Vertex ignore, bool[] visit)
    {
      var queue = new Queue<Vertex>();
      visit[start.index] = true;
      queue.Enqueue(start);
      while (queue.Count > 0)
      {
        var v = queue.Dequeue();
        foreach (Edge edge in v.edges)
        {
          var w = edge.GetVertex(v);
          if (!visit[w.index] && !w.Occupied(false) && w != ignore)
          {
            visit[w.index] = true;
            queue.Enqueue(w);
          }
        }
      }
    }

    private Vertex FindVertex(Node<T> node)
    {
      if (node == null )
        Logger.LogError("GraphPathFinder2:FindVertex:Node is null");
        
      Vertex vert;
      if (_vertexDict.TryGetValue(node.stringKey, out vert))
        return vert;

      Logger.LogWarning("Not found vertex with tileName " + node.stringKey);
      return null;
    }

    private Vertex FindVertex(string key)
    {
      Vertex vert;
      if (_vertexDict.TryGetValue(key, out vert))
        return vert;

      Logger.LogWarning("Not found vertex with tileName " + key);
      return null;
    }

    private VertexPair PathSLToVertexPair(PathSL pathSL, int groupIndex)
    {
      return new VertexPair(FindVertex(pathSL.fromTile), FindVertex(pathSL.toTile), groupIndex); ;
    }

    /// <summary>
    /// Turns each way's ordered segments into vertex pairs tagged with the way's index and drops
    /// exact repeats of from, to and group. Each distinct destination is registered in the cache,
    /// then the pairs are sorted by group and all real paths are recomputed.
    /// </summary>
    public void InitWays(WaySL[] ways)
    {
      if (ways == null || ways.Length == 0) { _ways = null; return; }

      VertexPair newVertexPair = null;
      // Reads the captured variable, so it always compares against the pair built in the current
      // iteration.
      System.Func<VertexPair, bool> isSamePair = delegate(VertexPair vp)
      {
        return vp.From == newVertexPair.From && vp.To == newVertexPair.To && vp.GroupIndex == newVertexPair.GroupIndex;
      };

      var vertexPairList = new List<VertexPair>();
      foreach (var w in ways)
      {
        if (w.OrderedPaths == null) continue;
          
        foreach (var p in w.OrderedPaths)
        {
          newVertexPair = PathSLToVertexPair(p, w.index);
          // Missing endpoints are logged, but the pair is still kept.
          if (newVertexPair.To == null)
          {
            Logger.LogError("pair.To is null!!! " + p);
          }

          if (newVertexPair.From == null)
          {
            Logger.LogError("pair.From is null!!! " + p);
          }

          if (vertexPairList.Count == 0 || vertexPairList.FirstOrDefault(isSamePair) == null)
          {
            vertexPairList.Add(newVertexPair);
            AddToCache(newVertexPair.To);
          }
        }
      }
      vertexPairList.Sort((x, y) => x.GroupIndex - y.GroupIndex);
      _ways = vertexPairList.ToArray();

      UpdateAllPaths();
    }

    /// <summary>
    /// Clears every DFS mark and bridge flag, then starts a DFS from each unvisited path vertex
    /// with edges, so every connected component is covered.
    /// </summary>
    private void UpdateGraphCutVertexAndBridges()
    {
      lock (_dsfSync)
      {
        _dsfTimer = 0;
        foreach (Vertex v in _graph)
        {
          v.used = false;
          v.tin = 0;
          v.fup = 0;
          v.isCutVertex = false;
          foreach (Edge e in v.edges)
          {
            e.isBridge = false;
          }
        }

        foreach (Vertex v in _graph)
        {
          if (v.IsPathNode && v.edges.Length > 0 && !v.used)
          {
            DepthFirstSearch(v, null);
          }
        }
      }
    }

    /// <summary>
    /// For each way pair, the real route from From to To is walked, and both ends of any bridge
    /// edge on it are locked. Build-pathable cut vertices not yet locked are queued and then tested
    /// by CheckVertexIsLockPath. The lock is reentrant, so the nested lock in
    /// UpdateGraphCutVertexAndBridges does not block.
    /// </summary>
    public void UpdateLockedNodes()
    {
      lock (_dsfSync)
      {
        if (_ways == null)
          return;

        UpdateGraphCutVertexAndBridges();

        var waysWithoutExit = new HashSet<int>();

        foreach (var v in _graph)
        {
          v.node.isLockPath = false;
        }

        foreach (VertexPair w in _ways)
        {
          // The walk starts at From and follows prev links toward To; if To's paths are not
          // cached, they are computed here.
          for (PathToVertex p = GetPathToVertex(w.From, w.To); p != null; p = p.GetPrevPath(false))
          {
            if (p.IsBridge(false))
            {

              p.vertex.node.isLockPath = true;
              PathToVertex prevPath = p.GetPrevPath(false);

              // A vertex locked through a bridge needs no reachability test, so it is dropped if
              // an earlier cut-vertex step queued it.
              if (p.vertex.IsBuildPathNode)
                waysWithoutExit.Remove(p.vertex.index);

              if (prevPath != null)
              {
                prevPath.vertex.node.isLockPath = true;
                if (prevPath.vertex.IsBuildPathNode)
                  waysWithoutExit.Remove(prevPath.vertex.index);
              }
            }
            else if (p.vertex.isCutVertex)
            {
              if (p.vertex.IsBuildPathNode && !p.vertex.node.isLockPath)
                waysWithoutExit.Add(p.vertex.index);
            }
          }
        }

        // Each queued candidate that is still unlocked is locked only if removing it disconnects
        // some way pair.
        if (waysWithoutExit.Count > 0)
        {
          foreach (int i in waysWithoutExit)
          {
            var buildVert = _graph[i];
            if (!buildVert.node.isLockPath)
              buildVert.node.isLockPath = CheckVertexIsLockPath(buildVert);
          }
        }
      }
    }

    /// <summary>
    /// Returns vFrom's record in vTo's destination array, computing real-mode paths under the
    /// instance lock on a cache miss.
    /// </summary>
    private PathToVertex GetPathToVertex(Vertex vFrom, Vertex vTo)
    {
      PathToVertex[] paths;
      lock (this)
      {
        if (!_pathCache.TryGetValue(vTo, out paths))
        {
          paths = FindPathsFrom(vTo, false);
        }
      }

      return paths[vFrom.index];
    }

    /// <summary>
    /// Returns true when removing vert separates some way's endpoints. Pairs arrive sorted by
    /// group, and one BFS per group (from the first pair's From, ignoring vert) is reused for later
    /// pairs of that group, which must have both endpoints reached.
    /// </summary>
    private bool CheckVertexIsLockPath(Vertex vert)
    {
      bool[] visit = null;
      int curGroupIndex = int.MinValue;
      foreach (VertexPair item in _ways)
      {
        if (item.GroupIndex > curGroupIndex)
        {
          // On a group change, the previous group's visit array is checked first. If exactly one
          // endpoint of the new pair was reached, vert separates them; if both were, the array is
          // kept and no new BFS runs. For example, if group 0 reached both ends of group 1's pair,
          // group 1 reuses it.
          if (curGroupIndex > int.MinValue)
          {
            if (visit[item.From.index] && !visit[item.To.index])
              return true;

            if (!visit[item.From.index] && visit[item.To.index])
              return true;

            if (visit[item.From.index] && visit[item.To.index])
            {
              curGroupIndex = item.GroupIndex;
              continue;
            }
          }

          visit = new bool[_graph.Length];
          curGroupIndex = item.GroupIndex;
          VisitAllVertex(item.From, vert, visit);
          if (!visit[item.To.index])
          {
            return true;
          }
        }
        else if (item.GroupIndex == curGroupIndex)
        {
          if (!visit[item.From.index] || !visit[item.To.index])
          {
            return true;
          }
        }
      }

      return false;
    }
    /*
      Смысл обновления превью:
      - Если OccupiedNodes == null -> Значит разблокировали юниты и
        их можно не учитывать
      - Если OccupiedNodes.Length == 0 -> Значит разблокировали юниты, 
        но эти позиции могут блокировать флаги и их надо учитывать
    */
    public void UpdateAllPreviewPaths(Node<T>[] occupiedNodes)
    {
      // With null, real fields are recomputed and previewOccupied is left unchanged. Otherwise
      // previewOccupied is rewritten from occupiedNodes and only preview fields are recomputed,
      // for every cached destination.
      lock (this)
      {
        bool isOccupiedNodesExists = occupiedNodes != null;
        if (isOccupiedNodesExists)
        {
          if (occupiedNodes.Length > 0)
          {
            foreach (Vertex vert in _graph)
            {
              // Length is at least one here, so a single node is compared directly instead of
              // scanning with Contains.
              vert.previewOccupied = occupiedNodes.Length <= 1 ? vert.node == occupiedNodes[0] : occupiedNodes.Contains(vert.node);
            }
          }
          else
          {
            foreach (Vertex vert in _graph)
            {
              vert.previewOccupied = false;
            }
          }
        }

        foreach (var vert in _pathCache.Keys)
        {
          FindPathsFrom(vert, isOccupiedNodesExists);
        }
      }
    }

    public void UpdateAllPaths()
    {
      UpdateAllPreviewPaths(null);
    }
    /// <summary>
    /// Вернет минимальный путь.
    /// </summary>
    /// <param name="fromNode">Из какой точки будем получать.</param>
    /// <param name="toNode">В какую точку будем получать.</param>
    /// <returns>Может быть ноль, если путь невозможен.</returns>
    public Node<T>[] ShortestPath(Node<T> fromNode, Node<T> toNode)
    {      
      // Walks prev links from fromNode; the result excludes fromNode and ends with toNode, so
      // A–B–C from A to C gives [B, C]. Null is returned for identical nodes or when the walk does
      // not reach the destination.
      lock (this)
      {
        if (fromNode != toNode)
        {
          Vertex vertexTo = FindVertex(toNode);
          PathToVertex[] paths;
          if (!_pathCache.TryGetValue(vertexTo, out paths))
          {
            paths = FindPathsFrom(vertexTo, false);
          }

          var vertexFrom = FindVertex(fromNode);
          var waypointList = new List<Node<T>>();
          var path = paths[vertexFrom.index];
          while (path.GetPrevPath(false) != null)
          {
            path = path.GetPrevPath(false);
            waypointList.Add(path.vertex.node);
          }

          if (path.vertex == vertexTo && waypointList.Count > 0)
          {
            return waypointList.ToArray();
          }
        }
      }

      return null;
    }

    public VectorNode<T> GetVectorNode(Node<T> currentNode, Node<T> pathEndNode)
    {
      // Returns the real-mode VectorNode for currentNode toward pathEndNode, computing paths on a
      // cache miss.
      var current = FindVertex(currentNode);
      var pathEnd = FindVertex(pathEndNode);
      var path = GetPathToVertex(current, pathEnd);
      return path == null ? null : path.vectorNode;
    }

    public Node<T> GetPathNodeByKey(string strKey)
    {
      Vertex vertice;
      if (_vertexDict.TryGetValue(strKey, out vertice))
      {
        return vertice.node;
      }
      return null;
    }

    public Node<T>[] OrderedPathsToCheckpoints(PathSL[] orderedPaths)
    {
      // Adds a segment's fromTile only when it differs from the last node added: A→B, B→C gives
      // [A, B, C], while A→B, D→E gives [A, B, D, E]. Unknown keys add null.
      var nodeList = new List<Node<T>>(orderedPaths.Length);

      foreach (PathSL pathSL in orderedPaths)
      {
        if(nodeList.Count <= 0 || nodeList[nodeList.Count-1].stringKey != pathSL.fromTile)
          nodeList.Add(GetPathNodeByKey(pathSL.fromTile));

        nodeList.Add(GetPathNodeByKey(pathSL.toTile));
      }

      return nodeList.ToArray();
    }

    public VectorNode<T> GetPreviewVectorNode(Node<T> currentNode, Node<T> endNode)
    {
      var pathEnd = FindVertex(endNode);
      var current = FindVertex(currentNode);
      PathToVertex[] paths;

      lock (this)
      {
        // On a miss, both real and preview results are computed for the new destination before its
        // VectorNode is returned.
        if (!_pathCache.TryGetValue(pathEnd, out paths))
        {
          paths = FindPathsFrom(pathEnd, false);
          paths = FindPathsFrom(pathEnd, true);
        }
      }

      return paths[current.index].vectorNode;
    }

    public bool IsBridge(Node<T> node1, Node<T> node2)
    {
      // Returns the bridge flag from the last DFS for the edge between node1 and node2; false when
      // node1 is unknown or no such edge exists.
      Vertex vertex = FindVertex(node1);
      bool result = false;
      if (vertex != null)
      {
        foreach (Edge e in vertex.edges)
        {
          if (e.GetVertex(vertex).node == node2)
          {
            result = e.isBridge;
            break;
          }
        }
      }

      return result;
    }

    #region Classes

    /// <summary>
    /// Undirected edge; one instance can sit in both endpoints' edge arrays.
    /// </summary>
    private class Edge
    {
      private Vertex _vertex1;
      private Vertex _vertex2;

      public bool isBridge;
      public float cost;

      public Edge(Vertex vert1, Vertex vert2)
      {
        _vertex1 = vert1;
        _vertex2 = vert2;
      }

      public Vertex GetVertex(Vertex fromVertex)
      {
        // Returns the opposite endpoint, or null when fromVertex is neither endpoint.
        if (fromVertex == _vertex1)
          return _vertex2;

        if (fromVertex == _vertex2)
          return _vertex1;

        return null;
      }

      public bool IsDouble(Edge edge)
      {
        // True only for the same endpoints in the same order; IsAliquot also accepts reversed
        // order.
        return this._vertex1 == edge._vertex1 && this._vertex2 == edge._vertex2;
      }

      public bool IsAliquot(Edge edge)
      {
        return this._vertex1 == edge._vertex1 && this._vertex2 == edge._vertex2
          || this._vertex2 == edge._vertex1 && this._vertex1 == edge._vertex2;
      }
    }

    /// <summary>
    /// Holds the node, its index into path arrays, its edges, preview occupancy, and scratch state
    /// for the DFS.
    /// </summary>
    private class Vertex
    {
      public bool used;
      public int tin;
      public int fup;
      public bool isCutVertex;
      public int index;

      public Edge[] edges;

      public Node<T> node;

      public bool previewOccupied;

      public Vertex()
      {
      }

      public Edge FindEdgeTo(Vertex neighbor)
      {
        if (edges != null && edges.Length > 0)
        {
          foreach (Edge e in edges)
          {
            if (e.GetVertex(this) == neighbor)
            {
              return e;
            }
          }
        }

        return null;
      }

      public float Weight(bool isPreview)
      {
        // Weight charged on entering this vertex: 1e6 when occupied in the requested mode,
        // otherwise 1. Real occupation of the node or its value counts even in preview mode.
        if(isPreview && previewOccupied)
          return 1e6f;
        if (this.node != null)
          if(this.node.Value.occupied || this.node.occupied)
            return 1e6f;

        return 1;
      }

      public bool Occupied(bool isPreview)
      {
        // Same condition as Weight, as a boolean.
        return (isPreview && previewOccupied) || (this.node != null && (this.node.Value.occupied || this.node.occupied));
      }

      public bool IsPathNode
      {
        get
        {
          // A vertex without a node counts as a path node; Build and Obstacle tiles do not.
          return node != null ? (node.Value.tileType != TileTypes.Build && node.Value.tileType != TileTypes.Obstacle) : true;
        }
      }

      public bool IsBuildPathNode
      {
        get
        {
          return node != null ? ( node.Value.tileType == TileTypes.Build_Pathable || node.Value.tileType == TileTypes.Build_Pathable_Static ) : false;
        }
      }
    }

    private class VertexPair
    {
      /// <summary>
      /// Endpoints of one way segment plus the way index used to group and sort segments.
      /// </summary>
      public VertexPair(Vertex vFrom, Vertex vTo, int index)
      {
        this.From = vFrom;
        this.To = vTo;
        this.GroupIndex = index;
      }

      public Vertex From { get; private set; }
      public Vertex To { get; private set; }
      public int GroupIndex { get; private set; }
    }

    private class PathToVertex
    {
      /// <summary>
      /// Record for one vertex within one destination's array, with separate real and preview
      /// results chosen by each accessor's isPreview flag; isVisited and vectorNode are shared by
      /// both modes.
      /// </summary>
      public Vertex vertex;

      private PathToVertex _prevPath;
      private PathToVertex _previewPrevPath;

      private Edge _edge;
      private Edge _previewEdge;

      public Nullable<bool> isVisited;
      private float _cost;
      private float _previewCost;
      private int _vertexCount;
      private int _previewVertexCount;
      private bool _containsOccupiedNodes;
      private bool _previewContainsOccupiedNodes;
      public VectorNode<T> vectorNode;

      public PathToVertex(Vertex vert)
      {
        vertex = vert;
        vectorNode = new VectorNode<T>(vert.node);
      }

      public void SetPrevPath(PathToVertex path, Edge edge, bool isPreview)
      {
        if (isPreview)
        {
          _previewPrevPath = path;
          _previewEdge = edge;
        }
        else
        {
          _prevPath = path;
          _edge = edge;
        }
      }

      public PathToVertex GetPrevPath(bool isPreview)
      {
        return isPreview ? _previewPrevPath : _prevPath;
      }

      public float GetCost(bool isPreview)
      {
        return isPreview ? _previewCost : _cost;
      }

      public void SetCost(float cost, bool isPreview)
      {
        if (isPreview)
          _previewCost = cost;
        else
          _cost = cost;
      }

      public int GetVertexCount(bool isPreview)
      {
        return isPreview ? _previewVertexCount : _vertexCount;
      }

      public void SetVertexCount(int vertexCount, bool isPreview)
      {
        if (isPreview)
          _previewVertexCount = vertexCount;
        else
          _vertexCount = vertexCount;
      }

      public bool GetContainsOccupiedNodes(bool isPreview)
      {
        return isPreview ? _previewContainsOccupiedNodes : _containsOccupiedNodes;
      }

      public void SetContainsOccupiedNodes(bool containsOccupiedNodes, bool isPreview)
      {
        if (isPreview)
          _previewContainsOccupiedNodes = containsOccupiedNodes;
        else
          _containsOccupiedNodes = containsOccupiedNodes;
      }

      public bool IsBridge(bool isPreview)
      {
        // True when the edge leading to this record's prev link in the chosen mode is flagged as a
        // bridge; false at the destination.
        return isPreview ? (_previewEdge != null && _previewEdge.isBridge) : (_edge != null && _edge.isBridge);
      }

    }
    #endregion ~Classes
  }
}
