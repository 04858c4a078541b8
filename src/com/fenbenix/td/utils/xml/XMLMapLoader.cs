/*
 * Turns XML text into map, wave and level objects, and builds a map's tile GameObjects in the
 * scene. Readers are opened either from a Unity Resources text asset or from an in-memory XML
 * string. The text is first decoded again to drop any byte order mark, and external resources are
 * not resolved. A serializer from SerializeUtility then fills the object. LoadMapFile picks the
 * source, overlays data from a DiffMapSL and can call GenerateMap, which places tiles under a
 * "_Map" object and builds the waypoint graph. The static _layerCount is shared by GenerateMap and
 * AddLayer to number layers in tile names.
 */
using UnityEngine;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System;
using ICSharpCode.SharpZipLib.Zip;
using System.Runtime.CompilerServices;
using com.fenbenix.td.core;
using com.fenbenix.td.entities.towers;
using com.fenbenix.td.map;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.level;
using com.fenbenix.td.utils;
using com.fenbenix.td.ai;
using JsonFx.Json;
namespace com.fenbenix.td.utils.xml
{
public class XMLMapLoader : ScriptableObject
{
	/// <summary>
	/// Current layer index shared by GenerateMap and AddLayer. A full rebuild resets it to 0,
	/// loading tiles sets it to the last tile's layer, and each method adds one at its end.
	/// </summary>
	static private int _layerCount = 0;
	public static XmlTextReader OpenXmlFileForRead (string filename)
	{
		// The path is relative to a Resources folder, with no extension; a missing asset yields
		// null.
		TextAsset textAsset = (TextAsset)Resources.Load (filename);

		if (textAsset != null) {
			StringReader strr = new StringReader (GetTextWithoutBOM (textAsset));
			XmlTextReader retReader = new XmlTextReader (strr);
			// With no resolver, DTDs or entities the document references externally are not
			// fetched.
			retReader.XmlResolver = null;
			textAsset = null;
			return retReader;
		} 
		else 
		{
			// Callers see a null reader, skip deserializing and return null.
			Logger.LogError ("Text asset is null for file " + filename);
			return null;
		}
	}
	public static XmlTextReader OpenXmlForRead (string xml)
	{
		// Only null is rejected; an empty string still gets a reader, which fails once it is read.
		if (xml != null) {
			StringReader strr = new StringReader (GetTextWithoutBOM (xml));
			XmlTextReader retReader = new XmlTextReader (strr);
			retReader.XmlResolver = null;
			return retReader;
		} 
		else 
		{
			Logger.LogError ("xml is empty");
			return null;
		}
	}
	
	
	public static string GetTextWithoutBOM (TextAsset textAsset)
	{
		MemoryStream m = new MemoryStream (textAsset.bytes); 
		// The true flag makes the reader pick the encoding from a byte order mark and drop it.
		// Without one it reads UTF-8, so bytes EF BB BF 3C… come out as "<…".
		StreamReader sr = new StreamReader (m, true);
		string text = sr.ReadToEnd ();
		sr.Close ();
		m.Close ();
		return text;
	}
	
	public static string GetTextWithoutBOM (string text)
	{
		// Encoding to UTF-8 turns a leading U+FEFF character into EF BB BF, which the reader then
		// recognises and drops.
		MemoryStream m = new MemoryStream (System.Text.Encoding.UTF8.GetBytes (text)); 
		StreamReader sr = new StreamReader (m, true);
		string outText = sr.ReadToEnd ();
		sr.Close ();
		m.Close ();
		return outText;
	}
	
	
	public static Waves LoadWavesFile (string filename, bool editorMode)
	{
		// An empty name returns null; a null name throws here.
		if (filename.Length > 0) {		
			XmlTextReader xtr = null;
			FileStream fs = null;
			
			// For example, "level1" becomes "TextResources/Maps/level1", a text asset under a
			// Resources folder.
			filename = "TextResources/Maps/" + filename;
			xtr = OpenXmlFileForRead (filename);
			Logger.LogInfo ("Loading " + filename);
			
			Waves waves = null;
			// When the asset is missing, waves stays null and null is returned.
			XmlSerializer deserializer = SerializeUtility.GetSerializer (typeof(Waves));
			if (xtr != null)
				waves = (Waves)deserializer.Deserialize (xtr);
			else if (fs != null)
				waves = (Waves)deserializer.Deserialize (fs);
			
			xtr = null;
			return waves;
		} else {
			return null;
		}		
	}
	
	public static Map<MapWaypointEntity> LoadMapFile (string filename, bool editorMode, bool generate, DiffMapSL diffMapSL)
	{	
		if (filename.Length > 0) {		
			XmlTextReader xtr = null;
			FileStream fs = null;
			Map<MapWaypointEntity> retMap = null;
			
			// An XML string cached in ResourceManager under the bare file name takes precedence
			// over every platform path.
			if (ResourceManager.Exists && ResourceManager.Instance.Maps != null && ResourceManager.Instance.Maps.ContainsKey(filename))
			{
				xtr = OpenXmlForRead(ResourceManager.Instance.Maps[filename]);
			}
			else if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
			{
				filename = "TextResources/Maps/" + filename;
				xtr = OpenXmlFileForRead (filename);
			}		
			else if(!editorMode)
			{
				filename = "TextResources/Maps/" + filename;
				xtr = OpenXmlFileForRead (filename);
			}
			else
			{
				// In desktop editor mode the name is used as a filesystem path as is;
				// FileMode.Open throws if the file is missing.
				fs = new FileStream (filename, FileMode.Open); 
			}
			
			XmlSerializer deserializer = SerializeUtility.GetSerializer (typeof(Map<MapWaypointEntity>));
			if (xtr != null)
				retMap = (Map<MapWaypointEntity>)deserializer.Deserialize (xtr);
			else if (fs != null)
				retMap = (Map<MapWaypointEntity>)deserializer.Deserialize (fs);

			xtr = null;

			if (diffMapSL != null && retMap != null)
			{
				// Tiles are swapped by name. If OrderedTiles[3] is named "Tile(0)_3" and the diff
				// holds a tile with that name, slot 3 takes the diff's TileSL.
				for(int i=0; i<retMap.OrderedTiles.Length; i++)
				{
					TileSL tileSL = diffMapSL.GetTileSLWithName(retMap.OrderedTiles[i].name);
					if (tileSL != null)
					{
						retMap.OrderedTiles[i] = tileSL;
					}
				}
				
				// The camera and modifier are replaced only when the diff supplies them.
				if(diffMapSL.mainCamera != null)
				{
					retMap.mainCamera = diffMapSL.mainCamera;
				}
				
				if(diffMapSL.modifier != null)
				{
					retMap.modifier = diffMapSL.modifier;
				}
			}
			
			if(retMap != null)
			{		
				if(generate)
				{
					// refresh is false, so existing tiles under "_Map" are destroyed and new ones
					// created.
					GenerateMap(ref retMap, editorMode, false);
				}
			}
			
			// The file stream stays open until after generation and is closed here.
			if(fs != null)fs.Close();
			
			return retMap;
		} else {
			return null;
		}
	}

	public static void GenerateMap(ref Map<MapWaypointEntity> map, bool editorMode, bool refresh)
	{
		System.Random rand = new System.Random();
		Material tileMaterial = (Material)AssetBundleManager.Instance.Load ("Materials/Other/TransparentColor", typeof(Material));		
		GameObject mapParent = null;		

		// A map with no Name counts as new. A blank grid is built via AddLayer instead of loading
		// OrderedTiles.
		bool generate = map == null || map.Name == null;
		mapParent = GameObject.Find ("_Map");
		
		// Without refresh, existing tile objects are destroyed (Unity defers Destroy to the end of
		// the frame) or "_Map" is created. With refresh, the existing objects are looked up by
		// name and reused.
		if (!refresh) {
			if (null != mapParent) {
				FieldTileEntity[] tiles = mapParent.GetComponentsInChildren<FieldTileEntity> ();
				foreach (FieldTileEntity tileTmp in tiles) {
					UnityEngine.Object.Destroy (tileTmp.gameObject);
				}
				_layerCount = 0;
			} else {
				mapParent = new GameObject ("_Map");
				_layerCount = 0;
			}	
		}
		

		List<MapWaypointEntity> waypointNodes = new List<MapWaypointEntity> ();
		List<MapWaypointEntity> startNodes = new List<MapWaypointEntity> ();
		List<MapWaypointEntity> finishNodes = new List<MapWaypointEntity> ();
		if (generate) {
			mapParent.transform.position = Vector3.zero;
			
			AddLayer (ref map);
		} else {
			int i = 0;
			// Rebuilt on every call, in OrderedTiles order.
			map.AllTiles = new List<FieldTileEntity>();
			foreach (TileSL tileSL in map.OrderedTiles) {
				GameObject newTile = null;
				Vector3 pos;
				Quaternion rot;
				
				if (!refresh) 
				{
					pos = Vector3.zero;
					rot = Quaternion.identity;
					if (editorMode) {
						newTile = (GameObject)UnityEngine.Object.Instantiate (GameObject.Find ("Library").GetComponent<Library> ().tileEditorPrefab, Vector3.zero, Quaternion.identity);
					} else {
						newTile = (GameObject)GameObject.Instantiate (MapManager.TilePrefab, Vector3.zero, Quaternion.identity);
					}		
					
					pos = tileSL.pos.GetPosition();			
					rot = tileSL.rot.GetRotation();			
			
					newTile.transform.position = pos;
					newTile.transform.rotation = rot;	
					
					newTile.transform.parent = mapParent.transform;				
					newTile.name = (tileSL.name).ToString();
				} else {
					// Refresh needs a scene object with exactly this tile's name.
					newTile = GameObject.Find(tileSL.name);
				}
				
				FieldTileEntity tile = newTile.GetComponent<FieldTileEntity> ();
				tile.editorMode = editorMode;
				tile.entitySL = tileSL;
				
				if (editorMode) {
					if (null != tile.GetComponent<Renderer> ()) {
						tile.GetComponent<Renderer> ().material = tileMaterial;
						tile.GetComponent<Renderer> ().enabled = true;
					}
				} else {				
					if (null != tile.GetComponent<Renderer> ()) {		
						tile.GetComponent<Renderer> ().enabled = MapManager.Instance.drawTiles;
					}
				}
				
				// Ensures later code can iterate mapObjects without a null check.
				if(tile.entitySL.mapObjects == null)
				{
					tile.entitySL.mapObjects = new MapObjectSL[0];
				}

				if (!refresh) {					
					// The serialized gid is cast straight to a TileTypes value.
					tile.SetTileType((TileTypes)tileSL.gid); 
					// Reads the single character at index 5 of names built by AddLayer.
					// "Tile(2)_17" gives '2', so layer 2.
					tile.layerNumber = Convert.ToInt16(tileSL.name.Substring(5, 1));	
					if (editorMode) {
						tile.Awake ();
					}
					if(tileSL.modifier != null && !tileSL.modifier.isEmpty && tile.modifierComponent != null)
					{
						tile.modifierComponent.ApplyModifier(tileSL.modifier.GetModifier(), true);

						// A tile whose applied modifier has a Prime field becomes the map's prime
						// tile; the last such tile wins.
						if(tile.modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.Prime))
						{
							map.primeTile = tile;
						}
					}
					tile.WarmUp ();	
					// After the loop this holds the last tile's layer. The increment at the end
					// then gives a following AddLayer the next number.
					_layerCount = tile.layerNumber;			
	
					if (tile.tileType == TileTypes.Build || tile.tileType == TileTypes.Build_Pathable || tile.tileType == TileTypes.Build_Pathable_Static) 
					{
						map.buildableCount++;						
					}
					else if (tile.tileType == TileTypes.Obstacle) 
					{
						// Next's upper bound is exclusive, so this picks one of "Obstacle1" to
						// "ObstacleN", where N is obstaclesPrefabs.Count. The Y rotation is a
						// whole degree from 0 to 359, and the tile is marked occupied.
						int numOb = rand.Next(0, Library.Instance.obstaclesPrefabs.Count);
						float rotY = rand.Next(0, 360);
						GameObject obstacle = (GameObject)GameObject.Instantiate(Library.Instance.GetMapObjectByName("Obstacle" + (numOb + 1)), Vector3.zero, Quaternion.identity);
						obstacle.transform.position = tile.info.transform.position;
						obstacle.transform.rotation = Quaternion.Euler(0, rotY, 0);
						tile.occupied = true;						
					}
				}

				// This runs on refresh too, using each tile's existing type. Pathable types become
				// graph nodes, Start and Prime tiles also become start nodes, and Finish tiles
				// become finish nodes.
				if (tile.tileType == TileTypes.Path 
				    || tile.tileType == TileTypes.Build_Pathable 
				    || tile.tileType == TileTypes.Start 
				    || tile.tileType == TileTypes.Finish 
				    || tile.tileType == TileTypes.Build_Pathable_Static 
				    || tile.tileType == TileTypes.Random_Rune 
				    || tile.tileType == TileTypes.Random_Rune_Pathable 
				    || tile.tileType == TileTypes.Random_Totem 
				    || tile.tileType == TileTypes.Prime) 
				{
					waypointNodes.Add (tile);
				}
				if(tile.tileType == TileTypes.Start || tile.tileType == TileTypes.Prime)
				{
					startNodes.Add(tile);
				}
				if(tile.tileType == TileTypes.Finish)
				{
					finishNodes.Add(tile);
				}

				
				map.AllTiles.Add (tile);
				i++;
			}
		}


		// In the new-map branch the lists stay empty, so the graph gets no nodes.
		GraphPathFinder<MapWaypointEntity> graphFinder = new GraphPathFinder<MapWaypointEntity> ();
		map.graph = graphFinder.InitWithNodes (waypointNodes);
		
		map.startNodes = startNodes;
		map.finishNodes = finishNodes;
		
		_layerCount++;
	}
	
	public static void AddLayer (ref Map<MapWaypointEntity> map)
	{
		Material tileMaterial = (Material)AssetBundleManager.Instance.Load ("Materials/Other/TransparentColor", typeof(Material));
		GameObject mapParent = null;
		
		mapParent = GameObject.Find ("_Map");
		int n = 0;
		// Cells are numbered row by row, so n = i * Width + j.
		for (int i = 0; i < map.Height; i++) {
			for (int j = 0; j < map.Width; j++) {
				Vector3 pos = Vector3.zero;
				Quaternion rot = Quaternion.identity;
				GameObject tile = (GameObject)GameObject.Instantiate (MapManager.TileEditorPrefab, Vector3.zero, Quaternion.identity);							
				
				// Column 0 sits Width / 2 tile widths left of the origin, and x grows with the
				// column. Row 0 sits Height / 2 tile depths forward, and z shrinks with the row.
				// Row 0 is therefore the far edge.
				pos = new Vector3 (-map.Width / 2 * tile.GetComponent<Renderer> ().bounds.size.x + j * tile.GetComponent<Renderer> ().bounds.size.x, //x					
				                0f, //y
				                map.Height / 2 * tile.GetComponent<Renderer> ().bounds.size.z - i * tile.GetComponent<Renderer> ().bounds.size.z);
				
				tile.transform.position = pos;
				tile.transform.rotation = rot;
				
				tile.transform.parent = mapParent.transform;				
				// Names like "Tile(0)_5" carry the layer that GenerateMap later reads back from
				// index 5.
				tile.name = "Tile(" + _layerCount + ")_" + n;
				
				FieldTileEntity ts = tile.GetComponent<FieldTileEntity> ();				
				ts.GetComponent<Renderer> ().material = tileMaterial;
				ts.editorMode = true;
				ts.row = i;
				ts.col = j;
				// Every new cell starts as Terrain.
				ts.SetTileType(TileTypes.Terrain); 
				ts.layerNumber = _layerCount;

				MeshRenderer selectionMesh = tile.GetComponent<MeshRenderer> ();
				if (selectionMesh) {
					selectionMesh.enabled = true;
				}

				n++;
			}
		}

		_layerCount++;
	}
	
	public static void RemoveLayer ()
	{
	}
	
	public static LevelsSL LoadLevelsFile (string filename)
	{	
		if (filename.Length > 0) {		
			XmlTextReader xtr = null;
			FileStream fs = null;
			
			// Mobile reads from Resources. Other platforms open the file under Assets/Resources,
			// relative to the working directory.
			if (Application.platform == RuntimePlatform.IPhonePlayer ||
			    Application.platform == RuntimePlatform.Android)
			{
				filename = "TextResources/XML/" + filename;
				xtr = OpenXmlFileForRead (filename);
			}
			else
			{
				filename = "Assets/Resources/TextResources/XML/" + filename;
				fs = new FileStream(filename, FileMode.Open);
			}
			
			LevelsSL levels = null;
			XmlSerializer deserializer = SerializeUtility.GetSerializer (typeof(LevelsSL));
			if (xtr != null)
				levels = (LevelsSL)deserializer.Deserialize (xtr);
			else if (fs != null)
				levels = (LevelsSL)deserializer.Deserialize (fs);
			
			xtr = null;
			
			if (fs != null)
				fs.Close ();
			
			return levels;
		} else
			return null;
	}

	/// <summary>
	/// Logs an element the serializer could not map, with its text, position and node type.
	/// </summary>
	static private void Serializer_UnknownNode (object sender, XmlNodeEventArgs e)
	{
		Logger.LogInfo ("Unknown Node:" + e.Name + " with \t" + e.Text + " line " + e.LineNumber + " line position " + e.LinePosition + " node type " + e.NodeType + " local name " + e.LocalName);
	}
	
	
	/// <summary>
	/// Logs an attribute the serializer could not map, as name='value'.
	/// </summary>
	static private void Serializer_UnknownAttribute (object sender, System.Xml.Serialization.XmlAttributeEventArgs e)
	{
		XmlAttribute attr = e.Attr;
		Logger.LogInfo ("Unknown attribute " + attr.Name + "='" + attr.Value + "'");
	}
}
}
