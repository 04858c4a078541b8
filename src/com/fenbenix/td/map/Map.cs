/*
 * Holds a level map read by XmlSerializer (name, size, ordered tile records, camera, modifier and
 * dialogues) plus runtime-only path data that serialization skips: grid, waypoint graph, start and
 * finish nodes, tile entities and a path cache. Cached paths sit in a linked list keyed by their
 * from and to nodes. GetPath searches the graph right away, while GetPathWithoutFinding and
 * AddEmptyPath only mark a path NeedToCalculate for a caller to compute later. ValidatePath and
 * UpdatePath send a cached path back to Invalid when a node on it becomes occupied or when a
 * caller asks, so the next GetPath searches again. The other classes are serializable records for
 * tiles, diff maps, map objects and vectors.
 */
using System.Collections.Generic;

using System.Xml.Serialization;
using JsonFx.Json;

using UnityEngine;
using com.fenbenix.td.ai;
using com.fenbenix.td.core;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.utils.render;


namespace com.fenbenix.td.map
{
    /// <summary>
    /// T is the waypoint type held by graph nodes, grid cells and paths.
    /// </summary>
    [System.Serializable]
    public class Map < T > where T : IWaypoint
    {
		[XmlAttribute( "isStaticPath" )]
		public bool isStaticPath = false;
        
		[XmlAttribute( "mapType" )]
        public MapType mapType;
        
		
		[XmlAttribute( "name" )]
        public string Name;
        
		[XmlAttribute( "width" )]
        public int Width;
        
		[XmlAttribute( "height" )]
        public int Height;
        
		[XmlArrayItem( typeof( TileSL ), ElementName = "tile" ), XmlArray( "data" ) ]
        public TileSL[] OrderedTiles;

        [XmlElement( typeof( MainCameraSL ), ElementName = "mainCamera" )]
        public MainCameraSL mainCamera;

        [XmlElement( typeof( ModifierSL ), ElementName = "modifier" )]
        public ModifierSL modifier;

        [XmlArray( "dialogues" ), XmlArrayItem( typeof( DialogSL ), ElementName = "dialog" )]
        public DialogSL[] dialogs;


        #region Waypoint graph (path)
        /// <summary>
        /// Starts empty and is never serialized, so a loaded map has no cached paths until the
        /// first request.
        /// </summary>
        [System.NonSerialized]
        [XmlIgnore, JsonIgnore]
        LinkedList< Path< T > > _paths = new LinkedList< Path< T > >( );

        [System.NonSerialized]
        [JsonIgnore]
        [XmlIgnore]
        public int buildableCount = 0;
        
        [System.NonSerialized]
        [JsonIgnore]
		[XmlIgnore]
        public GridNode< T >[][] grid;  // rectangular grid of path objects

        [System.NonSerialized]
        [JsonIgnore]
		[XmlIgnore]
        public Graph< T > graph;   // map graph (waypoints, connections and directions )

        [System.NonSerialized]
        [JsonIgnore]
		[XmlIgnore]
        public List< MapWaypointEntity > startNodes;

        [System.NonSerialized]
        [JsonIgnore]
		[XmlIgnore]
        public List< MapWaypointEntity > finishNodes;
        #endregion
        
		#region Map field tiles
		/// <summary>
		/// Tile entities are built at runtime and kept out of every serializer; AllTiles can
		/// replace the whole list.
		/// </summary>
		[System.NonSerialized]
		[XmlIgnore, JsonIgnore]
		List<FieldTileEntity> _allTiles = new List<FieldTileEntity>();
        
        [System.NonSerialized]
        [XmlIgnore]
        public FieldTileEntity primeTile;
        #endregion
        
		
		#region property
        [JsonIgnore]
        [XmlIgnore]
		public List<FieldTileEntity> AllTiles { get{ return _allTiles; } set{ _allTiles = value; } }
        #endregion


        #region Get
        /// <summary>
        /// Linear search by name over the ordered tiles, returning the first match or null when
        /// none matches.
        /// </summary>
        public TileSL GetTileSLForTile(string tileName)
        {
            foreach (TileSL nextTile in OrderedTiles)
            {
                if (nextTile.name == tileName)
                    return nextTile;
            }

            return null;
        }
        #endregion


        #region Generate path
        public Node< T > GetNodeForTile( string tile )
        {
            // The tile's name is the node key, so the graph must be built before this is called.
            return graph.Nodes.FindByKey( tile );
        }

        /// <summary>
        /// Searches at once and sets the status to Valid or Invalid. It always appends, even when
        /// the pair is already cached.
        /// </summary>
        public Path<T> AddPath(Node<T> fromNode, Node<T> toNode)
        {
            Path<T> pathToAdd = new Path<T>();
            pathToAdd.fromNode = fromNode;
            pathToAdd.toNode = toNode;
            pathToAdd.foundedPath = FindGraphPath(pathToAdd);
			// A null search result, which also happens when no graph exists, marks the path
			// Invalid.
			pathToAdd.status = (null != pathToAdd.foundedPath) ? PathStatuses.Valid : PathStatuses.Invalid;

            _paths.AddLast(pathToAdd);

            return pathToAdd;
        }

        public Path<T> AddEmptyPath(Node<T> fromNode, Node<T> toNode)
        {
            Path<T> pathToAdd = new Path<T>();
            pathToAdd.fromNode = fromNode;
            pathToAdd.toNode = toNode;
			// No search runs here; the status tells a caller that this path still has to be
			// computed.
			pathToAdd.status = PathStatuses.NeedToCalculate;

            _paths.AddLast(pathToAdd);

            return pathToAdd;
        }

        /// <summary>
        /// A cached path is checked again first. If it is still Valid it is returned; otherwise it
        /// is searched again in place. A pair that is not cached goes to AddPath.
        /// </summary>
        public Path<T> GetPath(Path<T> pathToGet)
        {
            if (_paths != null)
            {
                Path<T> founded = null;
                // When the cache holds several entries for the same pair, the loop keeps the last
                // one, which is the newest because entries are added at the end.
                foreach (Path<T> nextPath in _paths)
                {
                    if ((pathToGet.fromNode == nextPath.fromNode) && (pathToGet.toNode == nextPath.toNode))
                    {
                        founded = nextPath;
                    }
                }

                if (founded != null)
                {
					// ValidatePath may turn a Valid path Invalid when a node on it is now
					// occupied, which sends it to the search below.
					ValidatePath(ref founded);
                    
					if ((null != founded.foundedPath) && (founded.status == PathStatuses.Valid) )
                        return founded;

                    // The search overwrites the cached entry in place, so the caller gets the same
                    // object back, now Valid or Invalid.
                    founded.foundedPath = FindGraphPath(founded);
					founded.status = (null != founded.foundedPath) ? PathStatuses.Valid : PathStatuses.Invalid;
					
                    return founded;
                }
            }

            // The caller's path object is not stored; a new entry with the same two nodes is
            // cached instead.
            return AddPath( pathToGet.fromNode, pathToGet.toNode );
        }

        /// <summary>
        /// Never searches. It returns Calculating or Valid paths as they are, and marks any other
        /// path NeedToCalculate so a caller can compute it.
        /// </summary>
        public Path<T> GetPathWithoutFinding(Path<T> pathToGet)
        {
            if (_paths != null)
            {
                Path<T> founded = null;
                foreach (Path<T> nextPath in _paths)
                {
                    if ((pathToGet.fromNode == nextPath.fromNode) && (pathToGet.toNode == nextPath.toNode))
                    {
                        founded = nextPath;
                    }
                }

                if (founded != null)
                {
					ValidatePath(ref founded);
                    // A Calculating path is returned untouched, as is a Valid one whose node list
                    // is still clear of occupied nodes.
                    if ( (founded.status == PathStatuses.Calculating) || ((null != founded.foundedPath) && (founded.status == PathStatuses.Valid)) )
                        return founded;

                    // Invalid and NeedToCalculate entries alike end up NeedToCalculate; the old
                    // node list stays attached until a caller replaces it.
                    founded.status = PathStatuses.NeedToCalculate;
                    return founded;
                }
            }

            return AddEmptyPath(pathToGet.fromNode, pathToGet.toNode);
        }

		// Check if path is still valid: i.e. not blocked by any tower ( occupied )
		public void ValidatePath( ref Path<T> path )
		{
			// Only Valid paths are checked. Any occupied node makes the path Invalid, and any
			// other status is left unchanged.
			if ( null != path.foundedPath && path.status == PathStatuses.Valid )
			{
				// For example, with nodes A, B and C where B is occupied, the loop stops at B and
				// the path becomes Invalid.
				foreach ( Node<T> n in path.foundedPath )
				{
					if ( n.occupied  )
                    {
						path.status = PathStatuses.Invalid;
                        return;
                    }
				}
			}
		}
		
        /// <summary>
        /// Every cached entry for the pair is marked Invalid, not only the newest, so the next
        /// GetPath call searches again and GetPathWithoutFinding marks it NeedToCalculate.
        /// </summary>
        public void UpdatePath( Path<T> pathToUpdate )
        {
            if (_paths != null)
            {
                foreach (Path<T> nextPath in _paths)
                {
                    if ((pathToUpdate.fromNode == nextPath.fromNode) && (pathToUpdate.toNode == nextPath.toNode))
                    {
                        // Force re-calculation by marking path as invalid
						nextPath.status = PathStatuses.Invalid;
                    }
                }
            }
        }

		/// <summary>
		/// A new finder is set up on the current graph for each search, so the result reflects the
		/// graph at call time; null means there is no graph or no route, and callers treat it as
		/// Invalid.
		/// </summary>
		public List<Node<T>> FindGraphPath( Path<T> pathToFind )
        {
            if (graph == null)
                return null;

            GraphPathFinder<T> finder = new GraphPathFinder<T>();

            finder.InitWithGraph(graph);

            // default shortests path
            List<Node<T>> shortestPath = finder.ShortestPath(pathToFind.fromNode, pathToFind.toNode);

            return shortestPath;
        }
        #endregion


        #region Gizmo draw methods
        //gizmos
        public void DrawGraphGizmos()
        {
            // Draws every graph node, and does nothing while the graph is missing or empty.
            if (graph != null && graph.Nodes.Count > 0)
            {
                foreach (GraphNode<T> nextNode in graph.Nodes)
                {
                    nextNode.GizmoDraw();
                }
            }
        }

        public void DrawPathGizmos()
        {
            if (_paths.Count > 0)
            {
                foreach (Path<T> nextPath in _paths)
                {
                    if ( null != nextPath && null != nextPath.foundedPath)
                    {
                        // A path whose colour equals black gets a random colour, which it then
                        // keeps on later draws.
                        if( Color.black == nextPath.pathColor )
                        {
                            nextPath.pathColor = ColorUtils.RandomColor();                         
                        }
                        
                        // Each node draws toward the next one and the last node gets null; for
                        // example, a 3-node path draws links 0 to 1 and 1 to 2, then node 2 with
                        // null.
                        for (int i = 0; i < nextPath.foundedPath.Count; i++)
                        {
                            ((GraphNode<T>)nextPath.foundedPath[i]).GizmoPathDraw(nextPath.pathColor, (i < nextPath.foundedPath.Count - 1) ? nextPath.foundedPath[i + 1] : null);
                        }
                    }
                }
            }
        }
        #endregion
    }

    #region Tile map (grind) entity
    /// <summary>
    /// Serialized record for one tile with its placement, modifier and map objects; modifier and
    /// mapObjects start non-null, so a tile read without those elements still has an empty modifier
    /// and an empty array.
    /// </summary>
    [System.Serializable]
    public class TileSL : GameEntitySL
    {
        [XmlAttribute("gid")]
        public int gid;

        /// <summary>
        /// Layer number on map
        /// </summary>
        [XmlAttribute("layer")]
        public int layerNumber;

        /// <summary>
        /// id for binding with tile's xml name
        /// </summary>
        [XmlAttribute("id")]
        public int id;

        [XmlElement(typeof(Vector3SL), ElementName = "pos")]
        public Vector3SL pos;

        [XmlElement(typeof(QuaternionSL), ElementName = "rot")]
        public QuaternionSL rot;

        [XmlElement(typeof(ModifierSL), ElementName = "modifier")]
        public ModifierSL modifier = new ModifierSL();

        [XmlArrayItem(typeof(MapObjectSL), ElementName = "mapObject"), XmlArray("mapObjects")]
        public MapObjectSL[] mapObjects = new MapObjectSL[0];
    } // TileSL
    #endregion


    #region DiffMapSL
    /// <summary>
    /// Record that names a map file and carries its own tile list, camera and modifier.
    /// </summary>
    [System.Serializable]
    public class DiffMapSL
    {
        [XmlAttribute("mapFile")]
        public string mapFile;

        [XmlArrayItem(typeof(TileSL), ElementName = "tile"), XmlArray("tiles")]
        public TileSL[] grindTiles;

        [XmlElement(typeof(MainCameraSL), ElementName = "mainCamera")]
        public MainCameraSL mainCamera;

        [XmlElement(typeof(ModifierSL), ElementName = "modifier")]
        public ModifierSL modifier;

        #region Get methods
        /// <summary>
        /// Linear search by name over grindTiles, returning the first match or null.
        /// </summary>
        public TileSL GetTileSLWithName(string name)
        {
            for (int i = 0; i < grindTiles.Length; i++)
            {
                if (grindTiles[i].name == name)
                {
                    return grindTiles[i];
                }
            }

            return null;
        }
        #endregion
    } // DiffMapSL
    #endregion


    #region Tile object entity
    /// <summary>
    /// Serialized object placed on a tile, with a type, timer and interactive flag; parentTile and
    /// parentTileEntity are runtime links that no serializer writes.
    /// </summary>
    [System.Serializable]
    public class MapObjectSL : GameEntitySL
    {
        [XmlAttribute("objectType")]
        public MapObjectTypes objectType;

        [XmlAttribute("timer")]
        public float timer;

        [XmlAttribute("interactive")]
        public bool interactive;

        [XmlElement(typeof(Vector3SL), ElementName = "defaultRotation")]
        public Vector3SL defaultRotation = new Vector3SL(Vector3.zero);

        [System.NonSerialized]
        [JsonIgnore]
		[XmlIgnore]
        public TileSL parentTile;

		[System.NonSerialized]
		[XmlIgnore, JsonIgnore]
		public FieldTileEntity parentTileEntity;

        /// <summary>
        /// Orders by timer ascending for sorting; for example, timers 2.5 and 4 compare as -1, and
        /// equal timers compare as 0.
        /// </summary>
        public static int CompareMapObjectByTimer(MapObjectSL obj1, MapObjectSL obj2)
        {
            if (obj1.timer > obj2.timer)
            {
                return 1;
            }
            if (obj1.timer < obj2.timer)
            {
                return -1;
            }
            return 0;
        }
    } // MapObjectSL
    #endregion


    #region Infrastructure classes
    /// <summary>
    /// XmlSerializer needs the public parameterless constructor, and it writes the three components
    /// as x, y and z attributes.
    /// </summary>
    [System.Serializable]
    public class Vector3SL
    {
        [XmlAttribute("x")]
        public float X;

        [XmlAttribute("y")]
        public float Y;

        [XmlAttribute("z")]
        public float Z;

        public Vector3SL()
        {
            X = 0;
            Y = 0;
            Z = 0;
        }

        public Vector3SL(Vector3 pos)
        {
            X = pos.x;
            Y = pos.y;
            Z = pos.z;
        }

        public Vector3 GetPosition()
        {
            return new Vector3(X, Y, Z);
        }

        public void SetPosition(Vector3 pos)
        {
            X = pos.x;
            Y = pos.y;
            Z = pos.z;
        }
    }

    /// <summary>
    /// Two-component counterpart of Vector3SL, with the same attribute layout and conversions.
    /// </summary>
    [System.Serializable]
    public class Vector2SL
    {
        [XmlAttribute("x")]
        public float X;

        [XmlAttribute("y")]
        public float Y;

        public Vector2SL()
        {
            X = 0;
            Y = 0;
        }

        public Vector2SL(Vector2 pos)
        {
            X = pos.x;
            Y = pos.y;
        }

        public Vector2 GetPosition()
        {
            return new Vector2(X, Y);
        }

        public void SetPosition(Vector2 pos)
        {
            X = pos.x;
            Y = pos.y;
        }
    }
    #endregion
}
