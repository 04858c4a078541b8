/*
 * Wraps a Node<T> with two parallel sets of route data, one live and one preview, each made up of
 * a path cost, a node count, an occupied flag and a link to the next VectorNode. Every Get/Set
 * pair takes isPreview to pick the set, so one code path can fill either set without touching the
 * other. The property setters are private, which leaves the Set methods as the only way to change
 * the data.
 */
using com.fenbenix.td.level;
using com.fenbenix.td.core;
using com.fenbenix.td.utils;

namespace com.fenbenix.td.ai
{
  public class VectorNode<T> where T : IWaypoint
  {
    public VectorNode(Node<T> node)
    {
      Node = node;
    }

    /// <summary>
    /// Assigned only by the constructor.
    /// </summary>
    public Node<T> Node { get; private set; }

    public float PathCost { get; private set; }

    public float PreviewPathCost { get; private set; }
    
    public float GetPathCost(bool isPreview)
    {
      return isPreview ? PreviewPathCost : PathCost;
    }

    public void SetPathCost(float cost, bool isPreview)
    {
      if (isPreview)
        PreviewPathCost = cost;
      else
        PathCost = cost;
    }

    public int NodesCount { get; private set; }

    public int PreviewNodesCount { get; private set; }

    public int GetNodesCount(bool isPreview)
    {
      return isPreview ? PreviewNodesCount : NodesCount;
    }
    
    public void SetNodesCount(int nodesCount, bool isPreview)
    {
      if (isPreview)
        PreviewNodesCount = nodesCount;
      else
        NodesCount = nodesCount;
    }

    public bool ContainsOccupiedNodes { get; private set; }

    public bool PreviewContainsOccupiedNodes { get; private set; }

    public bool GetContainsOccupiedNodes(bool isPreview)
    {
      return isPreview ? PreviewContainsOccupiedNodes : ContainsOccupiedNodes;
    }

    public void SetContainsOccupiedNodes(bool containsOccupiedNodes, bool isPreview)
    {
      if (isPreview)
        PreviewContainsOccupiedNodes = containsOccupiedNodes;
      else
        ContainsOccupiedNodes = containsOccupiedNodes;
    }

    /// <summary>
    /// Links VectorNodes into a chain; the preview chain is kept separate through
    /// PreviewNextVector.
    /// </summary>
    public VectorNode<T> NextVector { get; private set; }

    public VectorNode<T> PreviewNextVector { get; private set; }

    public VectorNode<T> GetNextVector(bool isPreview)
    {
      return isPreview ? PreviewNextVector : NextVector;
    }

    public void SetNextVector(VectorNode<T> nextVector, bool isPreview)
    {
      if (isPreview)
        PreviewNextVector = nextVector;
      else
        NextVector = nextVector;
    }
  }
}
