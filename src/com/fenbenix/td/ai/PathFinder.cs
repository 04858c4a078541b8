/*
 * A* search over a 4-connected grid of GridNode<T>, where each step costs 1 and the heuristic is
 * Manhattan distance. InitializeWithGrid has to run before Search, because Neighbors indexes
 * _grid. Search keeps its working data on the nodes themselves (_g, _h, _f, _parent) and does not
 * clear these fields first, so values written by one search are still on the nodes for the next.
 * While it searches it also recolours tile renderers: expanded nodes turn red and newly opened
 * ones blue, and nodes on the walk back from the finish are coloured by tile type with their
 * renderers disabled.
 */
using System;
using System.Collections.Generic;
using com.fenbenix.td.core;
using com.fenbenix.td.utils;

namespace com.fenbenix.td.ai
{
  public class PathFinder<T> where T : IWaypoint
  {
    GridNode<T>[][] _grid;

    public PathFinder()
    {
    }

    public void InitializeWithGrid(GridNode<T>[][] grid)
    {
      _grid = grid;
    }

    public List<GridNode<T>> Search(GridNode<T> start, GridNode<T> end)
    {
      if (start != null && end != null)
      {
        List<GridNode<T>> open = new List<GridNode<T>>();
        List<GridNode<T>> closed = new List<GridNode<T>>();
        open.Add(start);
        while (open.Count > 0)
        {
          // Linear scan for the lowest _f; on a tie the earliest entry in open wins.
          int minCostIndex = 0;
          for (int i = 0; i < open.Count; i++)
          {
            if (open[i]._f < open[minCostIndex]._f)
            {
              minCostIndex = i;
            }
          }
          GridNode<T> q = open[minCostIndex];
          // Matches the goal by coordinates, not by reference.
          if (q._x == end._x && q._y == end._y)
          {
            GridNode<T> nextNode = q;
            List<GridNode<T>> finnalPath = new List<GridNode<T>>();
            // Walks parent links back from the goal, stopping at start, at a node with no parent
            // or at a node that is its own parent. The goal is included and start is not, so a
            // route (0,0)→(0,1)→(0,2) returns [(0,1),(0,2)] once reversed.
            while (nextNode._parent != null && nextNode._parent != nextNode && nextNode != start)
            {
              finnalPath.Add(nextNode);
              nextNode = nextNode._parent;
              // The node just stepped to is recoloured, which includes start on the last step,
              // while the goal itself is not recoloured.
              nextNode._fieldTile.info.renderer.enabled = false;
              switch (nextNode._fieldTile.tileType)
              {
                case TileTypes.Start:
                  nextNode._fieldTile.info.renderer.material.color = UnityEngine.Color.green;
                  break;
                case TileTypes.Finish:
                  nextNode._fieldTile.info.renderer.material.color = UnityEngine.Color.red;
                  break;
                case TileTypes.Prime:
                  nextNode._fieldTile.info.renderer.material.color = UnityEngine.Color.blue;
                  break;
                default:
                  nextNode._fieldTile.info.renderer.material.color = UnityEngine.Color.blue;
                  break;
              }
            }
            finnalPath.Reverse();
            return finnalPath;
          }
          // A node is added to open only when it is absent, so q occurs once and removing it
          // without adjusting the index is enough.
          for (int i = 0; i < open.Count; i++)
          {
            if (open[i] == q)
            {
              open.RemoveAt(i);
            }
          }
          closed.Add(q);
          q._fieldTile.info.renderer.material.color = UnityEngine.Color.red;
          List<GridNode<T>> neighbors = Neighbors(q);
          for (int i = 0; i < neighbors.Count; i++)
          {
            GridNode<T> neighbor = neighbors[i];
            // Tile types below Path are impassable, and occupied tiles are also refused here,
            // although Neighbors checks only the type.
            if (findGraphNode(closed, neighbor) || neighbor._fieldTile.tileType < TileTypes.Path || neighbor._fieldTile.occupied)
            {
              // not a valid node to process, skip to next neighbor
              continue;
            }

            // g score is the shortest distance from start 
            float gTempScore = q._g + 1;
            // Set when the neighbour is newly opened or when this route reaches it with a strictly
            // lower g.
            bool gIsBest = false;

            if (!findGraphNode(open, neighbor))
            {
              gIsBest = true;
              // _h is computed only when a node is first opened, because the goal does not change
              // during a search.
              neighbor._h = Heuristic(neighbor._x, neighbor._y, end._x, end._y);
              open.Add(neighbor);
              neighbor._fieldTile.info.renderer.material.color = UnityEngine.Color.blue;
            }
            else if (gTempScore < neighbor._g)
            {
              gIsBest = true;
            }

            if (gIsBest)
            {
              neighbor._parent = q;
              neighbor._g = gTempScore;
              neighbor._f = neighbor._g + neighbor._h;
            }
          }
        }
      }
      // Reached both when start or end is null and when the open list runs out.
      Logger.LogWarning("WARNING: No way to reach the finish point");
      return null;
    }


    /// <summary>
    /// Manhattan distance: for (1,2) to (4,0) it gives 3 + 2 = 5. With unit steps and no diagonals
    /// it never overestimates the remaining number of steps.
    /// </summary>
    int Heuristic(int x0, int y0, int x1, int y1)
    {
      int dx = Math.Abs(x1 - x0);
      int dy = Math.Abs(y1 - y0);
      return dx + dy;
    }


    /// <summary>
    /// Requires InitializeWithGrid first. The grid is rectangular (Map.grid), so the node's own
    /// column bounds y for the columns beside it too.
    /// </summary>
    List<GridNode<T>> Neighbors(GridNode<T> node)
    {
      List<GridNode<T>> neighbors = new List<GridNode<T>>();
      int x = node._x;
      int y = node._y;
      // Each direction is bounds-checked before it is indexed, and only tiles of type Path or
      // higher are returned.
      if (x > 0 && _grid[x - 1][y]._fieldTile.tileType >= TileTypes.Path)
        neighbors.Add(_grid[x - 1][y]);
      if (x < _grid.Length - 1 && _grid[x + 1][y]._fieldTile.tileType >= TileTypes.Path)
        neighbors.Add(_grid[x + 1][y]);
      if (y > 0 && _grid[x][y - 1]._fieldTile.tileType >= TileTypes.Path)
        neighbors.Add(_grid[x][y - 1]);
      if (y < _grid[x].Length - 1 && _grid[x][y + 1]._fieldTile.tileType >= TileTypes.Path)
        neighbors.Add(_grid[x][y + 1]);
      return neighbors;
    }

    /// <summary>
    /// Linear search by reference, used for both the open and closed lists.
    /// </summary>
    bool findGraphNode(List<GridNode<T>> searchin, GridNode<T> searchwhat)
    {
      for (int i = 0; i < searchin.Count; i++)
      {
        if (searchin[i] == searchwhat)
        {
          return true;
        }
      }
      return false;
    }
  }
}
