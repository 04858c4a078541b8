/*
 * Holds a grid cell's tile, x/y position, three score values, a debug string and a parent link,
 * all set once by the constructor; the tile is also exposed read-only.
 */
namespace com.fenbenix.td.ai
{
  public class GridNode<T> where T : IWaypoint
  {
    public T _fieldTile;
    public float _f, _g;
    public int _h;
    public GridNode<T> _parent;
    public int _x, _y;
    public string _debug = string.Empty;

    public GridNode(ref T fieldTile, int x, int y, float f, float g, int h, string debug, GridNode<T> parent)
    {
      _fieldTile = fieldTile;
      _f = f;
      _g = g;
      _h = h;
      _debug = debug;
      _parent = parent;
      _x = x;_y = y;
    }

    public T fieldTile
    {
      get { return _fieldTile; }
    }
  }
}
